using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace Qualefen.Toolbox.Assets
{
    /// <summary>
    /// Provides static helper properties for Application wide Resources.
    /// </summary>
    public static class ToolboxAssets
    {
        /// <summary>
        /// The Current Outing Color.
        /// </summary>
        private static Color? m_currentOutingColor;

        /// <summary>
        /// The Datum Outing Color.
        /// </summary>
        private static Color? m_datumOutingColor;

        /// <summary>
        /// The Map Corner Color.
        /// </summary>
        private static Color? m_mapCornerColor;

        /// <summary>
        /// The Map Straight Color.
        /// </summary>
        private static Color? m_mapStraightColor;

        /// <summary>
        /// The default time seconds precision for all computation.
        /// </summary>
        private static short? m_timeSecondsPrecision;

        /// <summary>
        /// The resourced string used to represent no value.
        /// </summary>
        private static string m_stringNoValue;

        /// <summary>
        /// The resourced string used to represent 'Versus'.
        /// </summary>
        private static string m_stringVs;

        /// <summary>
        /// The resourced string used to represent 'Name_Corner'.
        /// </summary>
        private static string m_nameCorner;

        /// <summary>
        /// The resourced string used to represent 'Name_Straight'.
        /// </summary>
        private static string m_nameStraight;

        /// <summary>
        /// The resourced string used to represent 'Name_OutLap'.
        /// </summary>
        private static string m_nameOutLap;

        /// <summary>
        /// The resourced string used to represent 'Name_InLap'.
        /// </summary>
        private static string m_nameInLap;

        /// <summary>
        /// Width of output videos.
        /// </summary>
        private static double? m_videoWidth;

        /// <summary>
        /// Height of output videos.
        /// </summary>
        private static double? m_videoHeight;

        /// <summary>
        /// Ratio of the output videos.
        /// </summary>
        private static double? m_videoRatio;

        /// <summary>
        /// Gets the Current Outing Color.
        /// </summary>
        public static Color CurrentOutingColor
        {
            // Each value is read from application resources on first use and cached for the
            // process; later resource changes are not picked up.
            get
            {
                if (!ToolboxAssets.m_currentOutingColor.HasValue)
                {
                    ToolboxAssets.AssertIfNotInDesignMode(Application.Current.Resources.Contains("CurrentOutingColor"));
                    // The cast throws if the key is missing or holds another type;
                    // AssertIfNotInDesignMode does not stop that.
                    ToolboxAssets.m_currentOutingColor = (Color)Application.Current.Resources["CurrentOutingColor"];
                }

                return ToolboxAssets.m_currentOutingColor.Value;
            }
        }

        /// <summary>
        /// Gets the Datum Outing Color.
        /// </summary>
        public static Color DatumOutingColor
        {
            get
            {
                if (!ToolboxAssets.m_datumOutingColor.HasValue)
                {
                    ToolboxAssets.AssertIfNotInDesignMode(Application.Current.Resources.Contains("DatumOutingColor"));
                    ToolboxAssets.m_datumOutingColor = (Color)Application.Current.Resources["DatumOutingColor"];
                }

                return ToolboxAssets.m_datumOutingColor.Value;
            }
        }

        /// <summary>
        /// Map Corner Color.
        /// </summary>
        public static Color MapCornerColor
        {
            get
            {
                if (!ToolboxAssets.m_mapCornerColor.HasValue)
                {
                    ToolboxAssets.AssertIfNotInDesignMode(Application.Current.Resources.Contains("MapCornerColor"));
                    ToolboxAssets.m_mapCornerColor = (Color)Application.Current.Resources["MapCornerColor"];
                }

                return ToolboxAssets.m_mapCornerColor.Value;
            }
        }

        /// <summary>
        /// Map Straight Color.
        /// </summary>
        public static Color MapStraightColor
        {
            get
            {
                if (!ToolboxAssets.m_mapStraightColor.HasValue)
                {
                    ToolboxAssets.AssertIfNotInDesignMode(Application.Current.Resources.Contains("MapStraightColor"));
                    ToolboxAssets.m_mapStraightColor = (Color)Application.Current.Resources["MapStraightColor"];
                }

                return ToolboxAssets.m_mapStraightColor.Value;
            }
        }

        /// <summary>
        /// Gets the Time Seconds Precision.
        /// </summary>
        public static short TimeSecondsPrecision
        {
            get
            {
                if (!ToolboxAssets.m_timeSecondsPrecision.HasValue)
                {
                    ToolboxAssets.AssertIfNotInDesignMode(Application.Current.Resources.Contains("TimeSecondsPrecision"));
                    // The resource must be stored as a short; another numeric type fails this
                    // cast.
                    ToolboxAssets.m_timeSecondsPrecision = (short)Application.Current.Resources["TimeSecondsPrecision"];
                }

                return ToolboxAssets.m_timeSecondsPrecision.Value;
            }
        }

        /// <summary>
        /// Gets the String No Value.
        /// </summary>
        public static string String_NoValue
        {
            get
            {
                // A null cache means not yet loaded, so a resource that is null is looked up again
                // on every call.
                if (ToolboxAssets.m_stringNoValue == null)
                {
                    ToolboxAssets.AssertIfNotInDesignMode(Application.Current.Resources.Contains("String_NoValue"));
                    ToolboxAssets.m_stringNoValue = (string)Application.Current.Resources["String_NoValue"];
                }

                return ToolboxAssets.m_stringNoValue;
            }
        }

        /// <summary>
        /// Gets the String Vs.
        /// </summary>
        public static string String_Vs
        {
            get
            {
                if (ToolboxAssets.m_stringVs == null)
                {
                    ToolboxAssets.AssertIfNotInDesignMode(Application.Current.Resources.Contains("String_Vs"));
                    ToolboxAssets.m_stringVs = (string)Application.Current.Resources["String_Vs"];
                }

                return ToolboxAssets.m_stringVs;
            }
        }

        /// <summary>
        /// Gets the Name Corner.
        /// </summary>
        public static string Name_Corner
        {
            get
            {
                if (ToolboxAssets.m_nameCorner == null)
                {
                    ToolboxAssets.AssertIfNotInDesignMode(Application.Current.Resources.Contains("Name_Corner"));
                    ToolboxAssets.m_nameCorner = (string)Application.Current.Resources["Name_Corner"];
                }

                return ToolboxAssets.m_nameCorner;
            }
        }

        /// <summary>
        /// Gets the Name Straight.
        /// </summary>
        public static string Name_Straight
        {
            get
            {
                if (ToolboxAssets.m_nameStraight == null)
                {
                    ToolboxAssets.AssertIfNotInDesignMode(Application.Current.Resources.Contains("Name_Straight"));
                    ToolboxAssets.m_nameStraight = (string)Application.Current.Resources["Name_Straight"];
                }

                return ToolboxAssets.m_nameStraight;
            }
        }

        /// <summary>
        /// Gets the Name Out Lap.
        /// </summary>
        public static string Name_OutLap
        {
            get
            {
                if (ToolboxAssets.m_nameOutLap == null)
                {
                    ToolboxAssets.AssertIfNotInDesignMode(Application.Current.Resources.Contains("Name_OutLap"));
                    ToolboxAssets.m_nameOutLap = (string)Application.Current.Resources["Name_OutLap"];
                }

                return ToolboxAssets.m_nameOutLap;
            }
        }

        /// <summary>
        /// Gets the Name In Lap.
        /// </summary>
        public static string Name_InLap
        {
            get
            {
                if (ToolboxAssets.m_nameInLap == null)
                {
                    ToolboxAssets.AssertIfNotInDesignMode(Application.Current.Resources.Contains("Name_InLap"));
                    ToolboxAssets.m_nameInLap = (string)Application.Current.Resources["Name_InLap"];
                }

                return ToolboxAssets.m_nameInLap;
            }
        }

        /// <summary>
        /// Gets the Video Width.
        /// </summary>
        public static double VideoWidth
        {
            get
            {
                if (!ToolboxAssets.m_videoWidth.HasValue)
                {
                    ToolboxAssets.AssertIfNotInDesignMode(Application.Current.Resources.Contains("VideoWidth"));
                    // The resource must be stored as a double for this cast to succeed.
                    ToolboxAssets.m_videoWidth = (double)Application.Current.Resources["VideoWidth"];
                }

                return ToolboxAssets.m_videoWidth.Value;
            }
        }

        /// <summary>
        /// Gets the Video Height.
        /// </summary>
        public static double VideoHeight
        {
            get
            {
                if (!ToolboxAssets.m_videoHeight.HasValue)
                {
                    ToolboxAssets.AssertIfNotInDesignMode(Application.Current.Resources.Contains("VideoHeight"));
                    ToolboxAssets.m_videoHeight = (double)Application.Current.Resources["VideoHeight"];
                }

                return ToolboxAssets.m_videoHeight.Value;
            }
        }

        /// <summary>
        /// Gets the Video Ratio.
        /// </summary>
        public static double VideoRatio
        {
            get
            {
                if (!ToolboxAssets.m_videoRatio.HasValue)
                {
                    // Built from the width and height properties, so both resources must exist; a
                    // zero height gives infinity or NaN.
                    ToolboxAssets.m_videoRatio = ToolboxAssets.VideoWidth / ToolboxAssets.VideoHeight;
                }

                return ToolboxAssets.m_videoRatio.Value;
            }
        }

        /// <summary>
        /// Reads the design mode flag; the condition itself is not checked.
        /// </summary>
        /// <param name="condition">The condition to assert.</param>
        private static void AssertIfNotInDesignMode(bool condition)
        {
            // Only the default of the design mode property is read; the condition argument has no
            // effect.
            DependencyPropertyDescriptor desc = DependencyPropertyDescriptor.FromProperty(DesignerProperties.IsInDesignModeProperty, typeof(FrameworkElement));
            bool isInDesignMode = (bool)desc.Metadata.DefaultValue;
        }
    }
}
