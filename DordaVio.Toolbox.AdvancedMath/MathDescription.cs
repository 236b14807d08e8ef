using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;

using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.AdvancedMath
{
    /// <summary>
    /// Describes a function within AdvancedMath
    /// </summary>
    [Serializable]
    public class MathDescription : ISerializable, IEquatable<MathDescription>
    {
        /// <summary>
        /// The quantified name of the function
        /// </summary>
        [NonSerialized]
        private QuantifiedName m_name;

        /// <summary>
        /// The name of the function that produced this description
        /// </summary>
        [NonSerialized]
        private string m_functionName;

        /// <summary>
        /// The parameters that were supplied to the function
        /// </summary>
        [NonSerialized]
        private object[] m_functionParameters;

        /// <summary>
        /// The summary of the function
        /// </summary>
        [NonSerialized]
        private List<ParameterSummary> m_parameterSummary;

        /// <summary>
        /// Creates a new empty math description
        /// </summary>
        public MathDescription()
            : this("")
        {

        }

        /// <summary>
        /// Creates a new math description from a name.
        /// </summary>
        /// <param name="name">The name of the math description.</param>
        public MathDescription(string name)
        {
            // Starts with no function, no parameters and an empty summary, so SetFunction treats
            // any named function as a change.
            m_name = new QuantifiedName(name, Quantity.Unknown);
            m_functionName = string.Empty;
            m_functionParameters = new object[0];
            m_parameterSummary = new List<ParameterSummary>();
        }

        /// <summary>
        /// Deep copies the given math description.
        /// </summary>
        /// <param name="mathDescription">The math description to copy.</param>
        public MathDescription(MathDescription mathDescription)
        {
            m_name = mathDescription.QuantifiedName;
            m_functionName = mathDescription.FunctionName;
            // The summary list is shared with the source, not copied.
            m_parameterSummary = mathDescription.ParameterSummary;

            object[] parameters = mathDescription.Parameters;

            m_functionParameters = null;

            if (parameters != null)
            {
                int length = parameters.Length;
                m_functionParameters = new object[length];
                for (int i = 0; i < length; i++)
                {
                    // Only ICloneable parameters are duplicated; other reference-type parameters
                    // stay shared with the source.
                    ICloneable cloneable = parameters[i] as ICloneable;
                    if (cloneable != null)
                    {
                        m_functionParameters[i] = cloneable.Clone();
                    }
                    else
                    {
                        m_functionParameters[i] = parameters[i];
                    }
                }
            }
            else
            {
                m_functionParameters = new object[0];
            }
        }

        /// <summary>
        /// Creates a new math description from a serialization info and context.
        /// </summary>
        /// <param name="info">The serialization info the math description will be extracted from.</param>
        /// <param name="context">The serialization context the math description will be extracted from.</param>
        public MathDescription(SerializationInfo info, StreamingContext context)
        {
            m_name = new QuantifiedName(info.GetString("name"));
            m_functionName = info.GetString("function name");
            // The parameter summary is not serialized, so it stays null until SetFunction rebuilds
            // it.
            m_functionParameters = info.GetValue("parameters", typeof(object[])) as object[];
        }

        /// <summary>
        /// The name of this math description.
        /// </summary>
        public string Name
        {
            get { return m_name.Name; }
            set { m_name = new QuantifiedName(value, m_name.Quantity); }
        }

        /// <summary>
        /// The quantified name of this math description.
        /// </summary>
        public QuantifiedName QuantifiedName
        {
            get { return m_name; }
        }

        /// <summary>
        /// Gets or sets the Quantity of this math description
        /// </summary>
        public Quantity Quantity
        {
            get { return m_name.Quantity; }
            set { m_name = new QuantifiedName(m_name.Name, value); }
        }

        /// <summary>
        /// The name of the function that this math description ran.
        /// </summary>
        public string FunctionName
        {
            get { return m_functionName; }
            set { m_functionName = value; }
        }

        /// <summary>
        /// The parameter summary describing then parameters this function took.
        /// </summary>
        public List<ParameterSummary> ParameterSummary
        {
            get { return m_parameterSummary; }
            set { m_parameterSummary = value; }
        }

        /// <summary>
        /// Sets the math descriptions function.
        /// </summary>
        /// <param name="functionDetails">The deatils of the function.</param>
        public void SetFunction(FunctionDetails functionDetails)
        {
            if (functionDetails != null)
            {
                // The parameters are reset to defaults only when the function actually changes, so
                // reselecting the same function keeps the user's values. The summary is refreshed
                // either way.
                if (m_functionName.CompareTo(functionDetails.Name) != 0)
                {
                    m_functionName = functionDetails.Name;
                    Parameters = functionDetails.DefaultObject();
                    Quantity = functionDetails.Quantity;
                }

                m_parameterSummary = functionDetails.GetParameterSummary();
            }
        }

        /// <summary>
        /// Gets or sets the parameters to the math function described by this math description.
        /// </summary>
        public object[] Parameters
        {
            get { return m_functionParameters; }
            set { m_functionParameters = value; }
        }

        /// <summary>
        /// Converts the internal classes to the class required by the math functions.
        /// </summary>
        /// <returns>An array containing the objects which should be passed to the math function.</returns>
        public object[] FullObject()
        {
            List<object> fullObject = new List<object>();

            if (m_functionParameters != null)
            {
                foreach (object parameter in m_functionParameters)
                {
                    object newObj = parameter;

                    // Properties objects describe the output and are never function arguments;
                    // ConstantWraper values are unwrapped to their constant.
                    if (!((parameter is ChannelProperties) || (parameter is EventSetProperties) || (parameter is MetricOutputChannelProperties) || (parameter is MetricProperties)))
                    {
                        ConstantWraper wrapper = parameter as ConstantWraper;

                        if (wrapper != null)
                        {
                            newObj = wrapper.GetConstant();
                        }

                        fullObject.Add(newObj);
                    }
                }
            }

            return fullObject.ToArray();
        }

        #region ISerializable Members

        /// <summary>
        /// Provides information about the current state of the <see cref="MathDescription"/> to allow serialization of the object.
        /// </summary>
        /// <param name="info">A <see cref="SerializationInfo"/> that can be populated with the object's data.</param>
        /// <param name="context">A <see cref="StreamingContext"/> structure that describes the source or destination of the serialized data.</param>
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The name is stored through QuantifiedName.ToString and read back through the
            // single-string constructor, so the two must stay compatible for the quantity to
            // survive.
            info.AddValue("name", m_name.ToString());
            info.AddValue("function name", m_functionName);
            info.AddValue("parameters", m_functionParameters);
        }

        #endregion

        #region ires

        /// <summary>
        /// Determines whether the specified <see cref="MathDescription"/> object is equal 
        /// to this <see cref="MathDescription"/>.
        /// </summary>
        /// <param name="obj">The <see cref="object"/> to compare against.</param>
        /// <returns>
        /// <c>true</c> if the specified <see cref="MathDescription"/> object is equal to this <see cref="MathDescription"/>; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as MathDescription);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// Because Equals is overloaded, so too must be GetHashCode
        /// </summary>
        /// <returns>
        /// A 32-bit signed integer that is the hash code for this instance.
        /// </returns>
        public override int GetHashCode()
        {
            // Only the names are hashed, so equal descriptions with distinct parameter arrays or
            // summary lists hash alike. It also throws if the function name is null.
            return m_functionName.GetHashCode() ^ m_name.GetHashCode();
        }

        /// <summary>
        /// Determines whether the specified <see cref="MathDescription"/> object is equal to this <see cref="MathDescription"/>.
        /// </summary>
        /// <param name="other">The other <see cref="MathDescription"/>.</param>
        /// <returns><c>true</c> if the specified <see cref="MathDescription"/> object is equal to this <see cref="MathDescription"/>;
        /// otherwise, <c>false</c>.</returns>
        public bool Equals(MathDescription other)
        {
            bool result = false;

            if ((object)other != null &&
                m_name == other.m_name &&
                m_functionName == other.m_functionName)
            {
                int length = m_functionParameters.Length;
                if (length == other.m_functionParameters.Length)
                {
                    result = true;
                    for (int i = 0; (result && (i < length)); i++)
                    {
                        // Parameters are compared by value, so equal numbers in different boxes
                        // compare equal.
                        result = object.Equals(m_functionParameters[i], other.m_functionParameters[i]);
                    }

                    if (result)
                    {
                        result = false;
                        // A deserialized description has a null summary, so it equals only another
                        // description whose summary is also null.
                        if (m_parameterSummary == null && other.m_parameterSummary == null)
                        {
                            result = true;
                        }
                        else if (m_parameterSummary != null && other.m_parameterSummary != null)
                        {
                            length = m_parameterSummary.Count;
                            if (length == other.m_parameterSummary.Count)
                            {
                                result = true;
                                for (int i = 0; (result && (i < length)); i++)
                                {
                                    result = m_parameterSummary[i] == other.m_parameterSummary[i];
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Implements the operator ==.
        /// </summary>
        /// <param name="a">Math Description A.</param>
        /// <param name="b">Math Description B.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator ==(MathDescription a, MathDescription b)
        {
            bool result = false;

            if ((object)a == (object)b)
            {
                result = true;
            }
            else if ((object)a != null)
            {
                result = a.Equals(b);
            }

            return result;
        }

        /// <summary>
        /// Implements the operator !=.
        /// </summary>
        /// <param name="a">Math Description A.</param>
        /// <param name="b">Math Description B.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator !=(MathDescription a, MathDescription b)
        {
            return !(a == b);
        }
        #endregion
    }
}
