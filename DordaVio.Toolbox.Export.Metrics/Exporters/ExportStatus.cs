using System;

namespace DordaVio.Toolbox.Export.Metrics.Exporters
{
    /// <summary>
    /// Contains information about exports being performed/logged.
    /// </summary>
    public class ExportStatus
        : Controls.Utility.NotifyPropertyChangedBase
    {
        /// <summary>
        /// Fields are assigned directly here, so construction raises no change notifications.
        /// </summary>
        internal ExportStatus(
            string name,
            TriggerType triggerType,
            string filePath,
            DordaVio.Toolbox.Metrics.Export.FileFormat fileFormat,
            string outing,
            System.Drawing.Color taskColor,
            System.Drawing.Color outingColor)
        {
            Name = name;
            TriggerType = triggerType;
            m_filePath = filePath;
            FileFormat = fileFormat;
            m_outing = outing;
            TaskColor = taskColor;
            OutingColor = outingColor;
        }

        /// <summary>
        /// The time the export was started.
        /// </summary>
        public DateTime StartTime { get; } = DateTime.Now;

        /// <summary>
        /// The name of the Configuration that is being exported.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The way the user initiated the startup of the export.
        /// </summary>
        public TriggerType TriggerType { get; }

        private string m_outing;
        /// <summary>
        /// The name of the outing being exported to.
        /// </summary>
        public string Outing
        {
            get { return m_outing; }
            internal set
            {
                // Each notifying setter raises only on an actual change. Assigning the same value
                // is silent.
                if (value != m_outing)
                {
                    m_outing = value;
                    OnPropertyChanged(nameof(Outing));
                }
            }
        }

        /// <summary>
        /// The color of the task tab in the main window.
        /// </summary>
        public System.Drawing.Color TaskColor { get; }

        /// <summary>
        /// The color of the outing tab in the main window.
        /// </summary>
        public System.Drawing.Color OutingColor { get; }

        private string m_filePath;
        /// <summary>
        /// The path of the file being created.
        /// </summary>
        public string FilePath
        {
            get { return m_filePath; }
            internal set
            {
                if (value != m_filePath)
                {
                    m_filePath = value;
                    OnPropertyChanged(nameof(FilePath));
                }
            }
        }

        /// <summary>
        /// The format of the file being created.
        /// </summary>
        public DordaVio.Toolbox.Metrics.Export.FileFormat FileFormat { get; }

        private double m_progress;
        /// <summary>
        /// The progress of the export.
        /// </summary>
        public double Progress
        {
            get { return m_progress; }
            internal set
            {
                // This is an exact double comparison, so a frequent progress callback raises one
                // notification for every distinct value.
                if (value != m_progress)
                {
                    m_progress = value;
                    OnPropertyChanged(nameof(Progress));
                }
            }
        }

        private DateTime? m_endTime;
        /// <summary>
        /// The time the export was completed.
        /// </summary>
        public DateTime? EndTime
        {
            get { return m_endTime; }
            // This setter is private. EndTime is only set when Result reaches a final state.
            private set
            {
                if (value != m_endTime)
                {
                    m_endTime = value;
                    OnPropertyChanged(nameof(EndTime));
                }
            }
        }

        private ExportResult m_result;
        /// <summary>
        /// The result of the export.
        /// </summary>
        public ExportResult Result
        {
            get { return m_result; }
            internal set
            {
                if (value != m_result)
                {
                    m_result = value;
                    OnPropertyChanged(nameof(Result));
                    // Any result other than Loading or Active counts as final. Progress jumps to
                    // 100 and the end time is stamped after the Result notification has been
                    // raised. Going back to Loading does not clear EndTime.
                    if (value != ExportResult.Loading &&
                        value != ExportResult.Active)
                    {
                        Progress = 100;
                        EndTime = DateTime.Now;
                    }
                }
            }
        }

        private string m_errorMessage;
        /// <summary>
        /// The error message, if a Result of <see cref="ExportResult.Failed"/> 
        /// or <see cref="ExportResult.Cancelled"/> occurred.
        /// </summary>
        public string ErrorMessage
        {
            get { return m_errorMessage; }
            internal set
            {
                if (value != m_errorMessage)
                {
                    m_errorMessage = value;
                    OnPropertyChanged(nameof(ErrorMessage));
                }
            }
        }
    }
}
