using System;

namespace DordaVio.Calibration
{
    /// <summary>
    /// The exception that is thrown when the calibration parser detects invalid syntax
    /// </summary>
    public class ParseException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the ParseException class.
        /// </summary>
        public ParseException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the ParseException class with a specified error MathNode and message.
        /// </summary>
        /// <param name="node">The node with the error conveyed in the exception.</param>
        /// <param name="exception">The message that describes the exception.</param>
        public ParseException(MathNode node, string exception) :
            base(exception)
        {
            // The node must not be null, since its start and end positions are read straight away.
            m_startPos = node.StartPos;
            m_endPos = node.EndPos;
        }

        /// <summary>
        /// Initializes a new instance of the ParseException class with a specified positional information and error message.
        /// </summary>
        /// <param name="startPosition">The starting position that conveyed the error.</param>
        /// <param name="endPosition">The end position that conveyed the error.</param>
        /// <param name="exception">The message that describes the exception.</param>
        public ParseException(int startPosition, int endPosition, string exception) :
            base(exception)
        {
            // The positions are stored as given, and nothing checks that the start comes before
            // the end.
            m_startPos = startPosition;
            m_endPos = endPosition;
        }

        #region Properties

        /// <summary>
        /// Gets the starting position of the calibration expression that conveyed the error.
        /// </summary>
        /// <value>The start position.</value>
        public int StartPos
        {
            get { return m_startPos; }
        }

        /// <summary>
        /// Gets the end position of the calibration expression that conveyed the error.
        /// </summary>
        /// <value>The end position.</value>
        public int EndPos
        {
            get { return m_endPos; }
        }

        #endregion

        #region Data Members

        /// <summary>
        /// These stay at zero when the parameterless constructor is used, so a zero position can
        /// also mean that no position was supplied.
        /// </summary>
        private int m_startPos;
        private int m_endPos;

        #endregion
    }
}
