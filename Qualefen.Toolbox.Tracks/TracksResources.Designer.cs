namespace Qualefen.Toolbox.Tracks {
    /// <summary>
    /// The track library's texts: error messages, default names and the file filter.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class TracksResources {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal TracksResources() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Qualefen.Toolbox.Tracks.TracksResources", typeof(TracksResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        public static string Error_BoundsMustContainMaxLon {
            get {
                return ResourceManager.GetString("Error_BoundsMustContainMaxLon", resourceCulture);
            }
        }

        public static string Error_BoundsMustContainMinLat {
            get {
                return ResourceManager.GetString("Error_BoundsMustContainMinLat", resourceCulture);
            }
        }

        public static string Error_BoundsMustContainMinLon {
            get {
                return ResourceManager.GetString("Error_BoundsMustContainMinLon", resourceCulture);
            }
        }

        public static string Error_BoundsMustDefineMaxLat {
            get {
                return ResourceManager.GetString("Error_BoundsMustDefineMaxLat", resourceCulture);
            }
        }

        public static string Error_CannotDefineBothStartFinishAndFinishMarkers {
            get {
                return ResourceManager.GetString("Error_CannotDefineBothStartFinishAndFinishMarkers", resourceCulture);
            }
        }

        public static string Error_CannotDefineBothStartFinishAndStartMarkers {
            get {
                return ResourceManager.GetString("Error_CannotDefineBothStartFinishAndStartMarkers", resourceCulture);
            }
        }

        public static string Error_ClosedTracksCannotDefineFinishMarker {
            get {
                return ResourceManager.GetString("Error_ClosedTracksCannotDefineFinishMarker", resourceCulture);
            }
        }

        public static string Error_ClosedTracksCannotDefineStartMarker {
            get {
                return ResourceManager.GetString("Error_ClosedTracksCannotDefineStartMarker", resourceCulture);
            }
        }

        public static string Error_DistancesMustBeMonotonicallyIncreasing {
            get {
                return ResourceManager.GetString("Error_DistancesMustBeMonotonicallyIncreasing", resourceCulture);
            }
        }

        public static string Error_EitherAllOrNoPointsMustSupplyDistance {
            get {
                return ResourceManager.GetString("Error_EitherAllOrNoPointsMustSupplyDistance", resourceCulture);
            }
        }

        public static string Error_FailedToOverwrite {
            get {
                return ResourceManager.GetString("Error_FailedToOverwrite", resourceCulture);
            }
        }

        public static string Error_FailedToSave {
            get {
                return ResourceManager.GetString("Error_FailedToSave", resourceCulture);
            }
        }

        public static string Error_FinishMarkerWithNoStartMarker {
            get {
                return ResourceManager.GetString("Error_FinishMarkerWithNoStartMarker", resourceCulture);
            }
        }

        public static string Error_InsufficientPermissionsToSave {
            get {
                return ResourceManager.GetString("Error_InsufficientPermissionsToSave", resourceCulture);
            }
        }

        public static string Error_InvalidMarkerType {
            get {
                return ResourceManager.GetString("Error_InvalidMarkerType", resourceCulture);
            }
        }

        public static string Error_InvalidSegmentType {
            get {
                return ResourceManager.GetString("Error_InvalidSegmentType", resourceCulture);
            }
        }

        public static string Error_InvalidXml {
            get {
                return ResourceManager.GetString("Error_InvalidXml", resourceCulture);
            }
        }

        public static string Error_MarkersMustContainTwoPoints {
            get {
                return ResourceManager.GetString("Error_MarkersMustContainTwoPoints", resourceCulture);
            }
        }

        public static string Error_MarkersMustDefineAType {
            get {
                return ResourceManager.GetString("Error_MarkersMustDefineAType", resourceCulture);
            }
        }

        public static string Error_MultipleFinishMarkers {
            get {
                return ResourceManager.GetString("Error_MultipleFinishMarkers", resourceCulture);
            }
        }

        public static string Error_MultipleStartFinishMarkers {
            get {
                return ResourceManager.GetString("Error_MultipleStartFinishMarkers", resourceCulture);
            }
        }

        public static string Error_MultipleStartMarkers {
            get {
                return ResourceManager.GetString("Error_MultipleStartMarkers", resourceCulture);
            }
        }

        public static string Error_MultipleTrackTypes {
            get {
                return ResourceManager.GetString("Error_MultipleTrackTypes", resourceCulture);
            }
        }

        public static string Error_MultipleTracks {
            get {
                return ResourceManager.GetString("Error_MultipleTracks", resourceCulture);
            }
        }

        public static string Error_NoGpxData {
            get {
                return ResourceManager.GetString("Error_NoGpxData", resourceCulture);
            }
        }

        public static string Error_NoSegments {
            get {
                return ResourceManager.GetString("Error_NoSegments", resourceCulture);
            }
        }

        public static string Error_NoTrack {
            get {
                return ResourceManager.GetString("Error_NoTrack", resourceCulture);
            }
        }

        public static string Error_OpenTracksCannotDefineStartFinishMarker {
            get {
                return ResourceManager.GetString("Error_OpenTracksCannotDefineStartFinishMarker", resourceCulture);
            }
        }

        public static string Error_PointNoLatitude {
            get {
                return ResourceManager.GetString("Error_PointNoLatitude", resourceCulture);
            }
        }

        public static string Error_PointNoLongitude {
            get {
                return ResourceManager.GetString("Error_PointNoLongitude", resourceCulture);
            }
        }

        public static string Error_SegmentsMustContainAtLeastTwoPoints {
            get {
                return ResourceManager.GetString("Error_SegmentsMustContainAtLeastTwoPoints", resourceCulture);
            }
        }

        public static string Error_SegmentsMustDefineAType {
            get {
                return ResourceManager.GetString("Error_SegmentsMustDefineAType", resourceCulture);
            }
        }

        public static string Error_StartMarkerWithNoFinishMarker {
            get {
                return ResourceManager.GetString("Error_StartMarkerWithNoFinishMarker", resourceCulture);
            }
        }

        public static string Filter_GpxFiles {
            get {
                return ResourceManager.GetString("Filter_GpxFiles", resourceCulture);
            }
        }

        public static string Name_Corner {
            get {
                return ResourceManager.GetString("Name_Corner", resourceCulture);
            }
        }

        public static string Name_DefaultTrack {
            get {
                return ResourceManager.GetString("Name_DefaultTrack", resourceCulture);
            }
        }

        public static string Name_Finish {
            get {
                return ResourceManager.GetString("Name_Finish", resourceCulture);
            }
        }

        public static string Name_Start {
            get {
                return ResourceManager.GetString("Name_Start", resourceCulture);
            }
        }

        public static string Name_StartFinish {
            get {
                return ResourceManager.GetString("Name_StartFinish", resourceCulture);
            }
        }

        public static string Name_Straight {
            get {
                return ResourceManager.GetString("Name_Straight", resourceCulture);
            }
        }
    }
}
