/*
 * Cuts a time window out of an outing's source video into a temporary clip file and computes
 * summary metrics over that same window. The constructor validates its inputs and reads venue and
 * recording time from the outing properties. Generate rebuilds the metric view models, narrows
 * them to the clip's time region, then runs the media copy on a worker task and reports its
 * progress through GenerationProgress. The Qualefen Live properties read those metrics, so they
 * are only usable after Generate has run CalculateMetrics. Dispose releases the metric view models
 * and deletes the generated clip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using DordaVio.DataAnalysis;
using Qualefen.Toolbox.Infrastructure;
using Qualefen.Toolbox.ViewModels;
using Qualefen.Toolbox.Media;

namespace Qualefen.Toolbox
{
    public sealed class SubClip : IDisposable
    {
        /// <summary>
        /// Bits in a binary megabyte (8 × 1024 × 1024), used to turn CompressedBitrateMBPerSecond
        /// into bits per second for the encoder.
        /// </summary>
        private const Double s_bitsInMB = 8388608;
        private const Double s_defaultCompressedBitrateMBPerSecond = 0.3;
        private const AudioFormat s_audioFormat = AudioFormat.AAC;
        /// <summary>
        /// Each entry pairs a metric slot with the alias name looked up in MetricAliasResolver;
        /// slots whose name does not resolve are left out of m_metrics.
        /// </summary>
        private static readonly QualefenLiveMetric[] s_qualefenLiveMetrics = 
        { 
            new QualefenLiveMetric(QualefenLiveMetricType.SouthLatitudeDegrees, "Min Latitude"),
            new QualefenLiveMetric(QualefenLiveMetricType.WestLongitudeDegrees, "Min Longitude"),
            new QualefenLiveMetric(QualefenLiveMetricType.NorthLatitudeDegrees, "Max Latitude"),
            new QualefenLiveMetric(QualefenLiveMetricType.EastLongitudeDegrees, "Max Longitude"),
            new QualefenLiveMetric(QualefenLiveMetricType.StartingAltitudeSi, "Starting Altitude"),
            new QualefenLiveMetric(QualefenLiveMetricType.MaxSpeedSi, "Max Speed"),
            new QualefenLiveMetric(QualefenLiveMetricType.MaxAbsLateralAccelSi, "Max Lateral G"),
            new QualefenLiveMetric(QualefenLiveMetricType.ProportionTimeOnBrakeSi, "Time On Brake"),
            new QualefenLiveMetric(QualefenLiveMetricType.ProportionTimeOnThrottleSi, "Time On Accelerator"),
        };

        private class QualefenLiveMetric
        {
            public QualefenLiveMetric(QualefenLiveMetricType type, String name)
            {
                Type = type;
                Name = name;
            }

            public QualefenLiveMetricType Type { get; private set; }
            public String Name { get; private set; }
        }

        private enum QualefenLiveMetricType
        {
            SouthLatitudeDegrees,
            WestLongitudeDegrees,
            NorthLatitudeDegrees,
            EastLongitudeDegrees,
            StartingAltitudeSi,
            MaxSpeedSi,
            MaxAbsLateralAccelSi,
            ProportionTimeOnBrakeSi,
            ProportionTimeOnThrottleSi,
        }

        private event EventHandler<ClipGenerationProgressEventArgs> GenerationProgressEvent;

        /// <summary>
        /// Filled by HookupMetrics; indexing a slot that was never hooked up throws
        /// KeyNotFoundException, which the Qualefen Live properties do not guard against.
        /// </summary>
        private Dictionary<QualefenLiveMetricType, MetricViewModel> m_metrics = new Dictionary<QualefenLiveMetricType, MetricViewModel>();

        private DataSelection m_dataSelection;

        /// <summary>
        /// StartTimeTicks is an offset from the start of the selection's first time region, and the
        /// same value is passed to the copier as its start position.
        /// </summary>
        public SubClip(DataSelection dataSelection, MetricAliasResolver metricAliasResolver, Int64 startTimeTicks, TimeSpan duration, Boolean isFullLap, Boolean includeAudio, Boolean applyAdditionalCompression, Double compressedBitrateMBPerSecond = s_defaultCompressedBitrateMBPerSecond)
        {
            if (dataSelection == null)
                throw new ArgumentNullException("dataSelection");
            if (duration.TotalSeconds <= 0)
                throw new ArgumentOutOfRangeException("duration");
            if (compressedBitrateMBPerSecond <= 0)
                throw new ArgumentOutOfRangeException();

            m_dataSelection = dataSelection;

            this.SourcePath = m_dataSelection.Outing.Source;
            // The outing's source media must exist on disk before any clip can be cut from it.
            if (String.IsNullOrEmpty(this.SourcePath) || !File.Exists(this.SourcePath))
                throw new ArgumentNullException("SourcePath");

            this.MetricAliasResolver = metricAliasResolver;
            this.StartTimeTicks = startTimeTicks;
            this.Duration = duration;
            this.IncludeAudio = includeAudio;
            this.ApplyAdditionalCompression = applyAdditionalCompression;
            this.CompressedBitrateMBPerSecond = compressedBitrateMBPerSecond;
            this.IsFullLap = isFullLap;

            // Hook up outing properties
            object outingPropertyValue = null;
            // Location falls back to an empty string when the venue property is missing or is not
            // a string.
            if (m_dataSelection.OutingProperties.TryGetValue(StandardOutingProperty.Venue, out outingPropertyValue) && outingPropertyValue is String)
                this.Location = (String)outingPropertyValue;
            else
                this.Location = String.Empty;

            DateTime now;
            TimeSpan utcOffset;
            if (m_dataSelection.OutingProperties.TryGetValue(StandardOutingProperty.OutingDateTime, out outingPropertyValue) && outingPropertyValue is DateTime)
            {
                now = (DateTime)outingPropertyValue;
                object outingTimeZoneValue;
                // The stored time zone is an offset in minutes, so a value of 60 gives +01:00; if
                // it is missing, the local offset at the outing time is used instead.
                if (m_dataSelection.OutingProperties.TryGetValue(StandardOutingProperty.OutingTimeZone, out outingTimeZoneValue) && outingTimeZoneValue is Int64)
                    utcOffset = TimeSpan.FromMinutes((Int64)outingTimeZoneValue);
                else
                    utcOffset = TimeZone.CurrentTimeZone.GetUtcOffset(now);
            }
            else
            {
                // With no recorded outing date, the clip is stamped with the current local time
                // and offset.
                now = DateTime.Now;
                utcOffset = TimeZone.CurrentTimeZone.GetUtcOffset(now);
            }

            this.TimeRecorded = new DateTimeOffset(now, utcOffset);
        }

        public String Location { get; private set; }
        public DateTimeOffset TimeRecorded { get; private set; }
        public MetricAliasResolver MetricAliasResolver { get; private set; }
        public String SourcePath { get; private set; }
        public Int64 StartTimeTicks { get; private set; }
        public TimeSpan Duration { get; private set; }
        public Boolean IsFullLap { get; private set; }
        public Boolean IncludeAudio { get; private set; }
        public Boolean ApplyAdditionalCompression { get; private set; }
        public Double CompressedBitrateMBPerSecond { get; private set; }
        public String ClipPath { get; private set; }

        /// <summary>
        /// Exposes the private event so that Generate's progress handler can check it and raise it
        /// directly.
        /// </summary>
        public event EventHandler<ClipGenerationProgressEventArgs> GenerationProgress
        {
            add { GenerationProgressEvent += value; }
            remove { GenerationProgressEvent -= value; }
        }

        #region Qualefen Live

        /// <summary>
        /// NaN readings, such as those from a window with no samples, are reported as 0 so that
        /// callers get a plain number.
        /// </summary>
        public Double SouthLatitudeDegrees { get { return EnsureNotNaN(m_metrics[QualefenLiveMetricType.SouthLatitudeDegrees].DisplayValue); } }
        public Double WestLongitudeDegrees { get { return EnsureNotNaN(m_metrics[QualefenLiveMetricType.WestLongitudeDegrees].DisplayValue); } }
        public Double NorthLatitudeDegrees { get { return EnsureNotNaN(m_metrics[QualefenLiveMetricType.NorthLatitudeDegrees].DisplayValue); } }
        public Double EastLongitudeDegrees { get { return EnsureNotNaN(m_metrics[QualefenLiveMetricType.EastLongitudeDegrees].DisplayValue); } }
        /// <summary>
        /// Altitude is taken in SI units, whereas the coordinate bounds use the display value.
        /// </summary>
        public Double StartingAltitudeSi { get { return EnsureNotNaN(m_metrics[QualefenLiveMetricType.StartingAltitudeSi].SIValue); } }
        public MetricViewModel MaxSpeed { get { return m_metrics[QualefenLiveMetricType.MaxSpeedSi]; } }
        public MetricViewModel MaxAbsLateralAccel { get { return m_metrics[QualefenLiveMetricType.MaxAbsLateralAccelSi]; } }
        public MetricViewModel ProportionTimeOnBrake { get { return m_metrics[QualefenLiveMetricType.ProportionTimeOnBrakeSi]; } }
        public MetricViewModel ProportionTimeOnThrottle { get { return m_metrics[QualefenLiveMetricType.ProportionTimeOnThrottleSi]; } }
        public String QualefenLiveUrl { get; set; }

        #endregion

        #region Generate

        public async Task<Boolean> Generate(CancellationToken cancellationToken)
        {
            // Each progress report is raised on its own task, attached to the parent and tied to
            // the cancellation token, so subscribers run off the copier's thread.
            ProgressHandler generationProgressHandler = (s, progress) =>
                System.Threading.Tasks.Task.Factory.StartNew(o =>
                {
                    if (GenerationProgressEvent != null)
                        GenerationProgressEvent(this, new ClipGenerationProgressEventArgs(progress));
                }, cancellationToken, TaskCreationOptions.AttachedToParent);

            Boolean generated = false;

            // A clip can be generated only once; ClipPath is set only after a successful copy.
            if (!String.IsNullOrEmpty(this.ClipPath))
                throw new InvalidOperationException("This clip has already been generated");

            // Metrics are rebuilt and scoped to this window before copying, so the Qualefen Live
            // values match the clip.
            CalculateMetrics();

            using (MFCopyWrapper mfCopy = new MFCopyWrapper())
            {
                if (ApplyAdditionalCompression)
                {
                    // For example, the default of 0.3 MB/s gives 0.3 × 8388608 = 2516582.4, which
                    // is truncated to 2516582 bits per second.
                    mfCopy.SetVideoAverageBitrate((uint)(CompressedBitrateMBPerSecond * s_bitsInMB));
                }

                mfCopy.SetStartPosition(StartTimeTicks);
                mfCopy.SetDuration((UInt64)Duration.Ticks);

                if (!IncludeAudio)
                {
                    mfCopy.ExcludeAudioStreams(true);
                }
                else
                {
                    // AAC is requested only if the copier lists it as supported; otherwise the
                    // copier's own audio choice stands.
                    SupportedFormat<AudioFormat> targetAudioFormat = MFCopyWrapper.SupportedAudioFormats.FirstOrDefault(f => f.Type == s_audioFormat);
                    if (targetAudioFormat != null)
                        mfCopy.SetTargetAudioFormat(targetAudioFormat.SubType);
                }

                mfCopy.Progress += generationProgressHandler;

                String targetPath = GenerateTargetPath();
                // The token only stops the copy from starting if it is already cancelled; once the
                // copy is running, it runs to completion.
                await System.Threading.Tasks.Task.Run(() => mfCopy.Copy(this.SourcePath, targetPath), cancellationToken);
                // Success is judged only by whether the target file exists after the copy.
                if (File.Exists(targetPath))
                {
                    generated = true;
                    this.ClipPath = targetPath;
                }
            }

            return generated;
        }

        #endregion

        #region Metrics

        /// <summary>
        /// Disposes any previous view models first, so that calling Generate or CalculateMetrics
        /// again does not leak them.
        /// </summary>
        private void HookupMetrics()
        {
            CleanupMetrics();

            foreach (QualefenLiveMetric metric in s_qualefenLiveMetrics)
            {
                MetricDisplayProperties metricDisplayProperties = MetricAliasResolver[metric.Name];
                if (metricDisplayProperties != null)
                {
                    MetricViewModel metricViewModel = new MetricViewModel(m_dataSelection, metricDisplayProperties, false);
                    m_metrics[metric.Type] = metricViewModel;
                }
            }
        }

        private void CleanupMetrics()
        {
            foreach (MetricViewModel metric in m_metrics.Values)
                metric.Dispose();

            m_metrics.Clear();
        }

        private void CalculateMetrics()
        {
            HookupMetrics();
            // For example, a first region starting at 1,000,000 ticks with StartTimeTicks of
            // 50,000,000 and a 10-second duration gives a region from 51,000,000 to 151,000,000
            // ticks. First() throws if the selection has no time regions.
            Int64 startTimeTicks = m_dataSelection.TimeRegions.First().Start + StartTimeTicks;
            TimeRegion activeTimeRegion = new TimeRegion(startTimeTicks, startTimeTicks + this.Duration.Ticks);
            foreach (MetricViewModel metric in m_metrics.Values)
                metric.Scalar.TimeRegion = activeTimeRegion;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Picks random names in the temp folder, keeping the source's extension, until it finds
        /// one that does not already exist.
        /// </summary>
        private String GenerateTargetPath()
        {
            String tempFolderPath = Path.GetTempPath();
            String fileExtension = Path.GetExtension(this.SourcePath);

            String targetPath;
            do
            {
                targetPath = Path.Combine(tempFolderPath, Path.GetRandomFileName());
                targetPath = Path.ChangeExtension(targetPath, fileExtension);
            } while (File.Exists(targetPath));

            return targetPath;
        }

        private static Double EnsureNotNaN(Double value)
        {
            return Double.IsNaN(value) ? 0 : value;
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// File.Exists returns false for a null ClipPath, so a clip that was never generated skips
        /// the delete. An IOException during the delete is ignored.
        /// </summary>
        private void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                CleanupMetrics();

                if (File.Exists(this.ClipPath))
                {
                    try
                    {
                        File.Delete(this.ClipPath);
                    }
                    catch (IOException)
                    {
                    }
                }
            }
        }

        #endregion
    }
}
