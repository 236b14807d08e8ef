// Part of the stand-in for the native analysis host: the reader of the host's own outing text
// file, which stands in for the logged data files the native host opens.
//
// The outing text file
// --------------------
// Plain text, one item a line, fields separated by spaces or tabs; blank lines and lines starting
// with '#' are skipped.
//   <property> <text>                an outing property, named as in StandardOutingProperty, e.g.
//                                    "TrackName Snetterton". Properties whose name holds "Date" are
//                                    read as dates; OutingDateTime (else Date) is the date and time of
//                                    time 0, which the model counts from 1 January 2000.
//   lap <seconds>                    a lap marker (a beacon crossing) at that time.
//   event <seconds> <set> <message>  an event of the event set named <set>; the message is the rest
//                                    of the line.
//   metrics <channel> <type> ...     metric generation on for the channel of that name: a metric of
//                                    each ChannelMetricType given ("Max", "Mean"...), named
//                                    "<channel> <type>" and shown in the channel's unit.
//   time <channel> <channel> ...     the column header, once: the time column, then a column a
//                                    channel, "Name[unit]" with a unit abbreviation of the units
//                                    database ("Speed[kph]", "GpsTime[sec]", "Oil[bar]"), or plain
//                                    "Name"; an unknown abbreviation or none makes a channel of no
//                                    quantity with that text as its user unit.
//   <seconds> <value> <value> ...    a row, after the header: the time in seconds from time 0 (rising
//                                    from row to row), then a value a channel, "-" for no sample. The
//                                    samples of a channel between two "-" make one data block, which
//                                    does not join the block before it. Values are held in the SI
//                                    unit of their quantity; the unit in the file is the channel's
//                                    display unit.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using DordaVio;
using DordaVio.DataAnalysis;

namespace AnalysisHost.Model
{
	/// <summary>
	/// The content of an outing text file, in the model's time (ticks from 1 January 2000).
	/// </summary>
	internal sealed class OutingFile
	{
		private static readonly DateTime s_epoch = new DateTime(2000, 1, 1);

		public readonly Dictionary<StandardOutingProperty, object> Properties = new Dictionary<StandardOutingProperty, object>();
		public readonly List<OutingChannel> Channels = new List<OutingChannel>();
		public readonly Dictionary<string, List<Event>> Events = new Dictionary<string, List<Event>>();
		public readonly List<string> EventNames = new List<string>();
		public readonly List<long> Laps = new List<long>();
		public long StartTime;
		public long EndTime;

		public static OutingFile Read(string path)
		{
			OutingFile file = new OutingFile();
			List<double> times = new List<double>();
			List<double> laps = new List<double>();
			List<Tuple<double, string, string>> events = new List<Tuple<double, string, string>>();
			List<Tuple<int, string[]>> metrics = new List<Tuple<int, string[]>>();
			string[] lines = File.ReadAllLines(path);
			for (int n = 0; n < lines.Length; n++)
			{
				string line = lines[n].Trim();
				if (line.Length == 0 || line[0] == '#')
				{
					continue;
				}
				string[] fields = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				double seconds;
				StandardOutingProperty property;
				if (fields[0] == "lap" && fields.Length == 2 && TryNumber(fields[1], out seconds))
				{
					laps.Add(seconds);
				}
				else if (fields[0] == "event" && fields.Length >= 3 && TryNumber(fields[1], out seconds))
				{
					events.Add(Tuple.Create(seconds, fields[2], string.Join(" ", fields, 3, fields.Length - 3)));
				}
				else if (fields[0] == "metrics" && fields.Length >= 3)
				{
					metrics.Add(Tuple.Create(n + 1, fields));
				}
				else if (fields[0] == "time" && file.Channels.Count == 0 && times.Count == 0)
				{
					for (int c = 1; c < fields.Length; c++)
					{
						file.Channels.Add(new OutingChannel(fields[c]));
					}
				}
				else if (TryNumber(fields[0], out seconds))
				{
					if (fields.Length != file.Channels.Count + 1 || (times.Count > 0 && seconds <= times[times.Count - 1]))
					{
						throw new FormatException(string.Format("{0}({1}): a row needs a rising time and a value for each channel of the header", path, n + 1));
					}
					times.Add(seconds);
					for (int c = 1; c < fields.Length; c++)
					{
						file.Channels[c - 1].AddSample(fields[c], path, n + 1);
					}
				}
				else if (!char.IsDigit(fields[0][0]) && Enum.TryParse(fields[0], out property))
				{
					string text = line.Substring(fields[0].Length).Trim();
					DateTime date;
					file.Properties[property] = fields[0].Contains("Date") && DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ? (object)date : text;
				}
				else
				{
					throw new FormatException(string.Format("{0}({1}): not a line of an outing text file", path, n + 1));
				}
			}

			object origin;
			long zero = file.Properties.TryGetValue(StandardOutingProperty.OutingDateTime, out origin) || file.Properties.TryGetValue(StandardOutingProperty.Date, out origin)
				? (origin is DateTime ? ((DateTime)origin - s_epoch).Ticks : 0) : 0;
			long[] ticks = times.ConvertAll(t => zero + Time.FromSeconds(t)).ToArray();
			file.StartTime = ticks.Length > 0 ? ticks[0] : zero;
			file.EndTime = ticks.Length > 0 ? ticks[ticks.Length - 1] : zero;
			foreach (OutingChannel channel in file.Channels)
			{
				channel.MakeBlocks(ticks);
			}
			foreach (Tuple<int, string[]> line in metrics)
			{
				OutingChannel channel = file.Channels.Find(c => c.Name.Name == line.Item2[1]);
				ChannelMetricType type = ChannelMetricType.Min;
				string unknown = line.Item2.Skip(2).FirstOrDefault(t => !Enum.TryParse(t, out type) || !Enum.IsDefined(typeof(ChannelMetricType), type));
				if (channel == null || unknown != null)
				{
					throw new FormatException(string.Format("{0}({1}): {2} is neither a channel of the header nor a metric type", path, line.Item1, channel == null ? line.Item2[1] : unknown));
				}
				channel.Metrics.AddRange(line.Item2.Skip(2).Select(t => (ChannelMetricType)Enum.Parse(typeof(ChannelMetricType), t)));
			}
			laps.Sort();
			file.Laps.AddRange(laps.ConvertAll(t => zero + Time.FromSeconds(t)));
			foreach (Tuple<double, string, string> e in events)
			{
				List<Event> set;
				if (!file.Events.TryGetValue(e.Item2, out set))
				{
					file.Events.Add(e.Item2, set = new List<Event>());
					file.EventNames.Add(e.Item2);
				}
				set.Add(new HostEvent(e.Item2, zero + Time.FromSeconds(e.Item1), e.Item3, path));
			}
			foreach (List<Event> set in file.Events.Values)
			{
				set.Sort((a, b) => a.Time.CompareTo(b.Time));
			}
			return file;
		}

		private static bool TryNumber(string text, out double value)
		{
			return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
		}
	}

	/// <summary>
	/// A channel column of an outing text file: its key, unit and samples.
	/// </summary>
	internal sealed class OutingChannel
	{
		private readonly List<double> m_values = new List<double>();

		public OutingChannel(string header)
		{
			int open = header.IndexOf('[');
			if (open <= 0 || !header.EndsWith("]", StringComparison.Ordinal))
			{
				open = header.Length;
			}
			string unitText = open < header.Length ? header.Substring(open + 1, header.Length - open - 2) : string.Empty;
			Quantity quantity;
			Unit unit;
			if (!UnitsDatabase.Instance.QuantityFromUnitAbbr(unitText, out quantity) || !UnitsDatabase.Instance.UnitFromUnitAbbr(unitText, out unit))
			{
				quantity = Quantity.UserType;
				unit = Unit.UserDefined;
			}
			Name = new QuantifiedName(header.Substring(0, open), quantity);
			Unit = unit;
			UserUnit = unitText;
			Minimum = double.NaN;
			Maximum = double.NaN;
		}

		public QuantifiedName Name { get; private set; }

		/// <summary>
		/// The unit of the file, the channel's display unit.
		/// </summary>
		public Unit Unit { get; private set; }
		public string UserUnit { get; private set; }
		public int DecimalPlaces { get; private set; }
		public double Minimum { get; private set; }
		public double Maximum { get; private set; }
		public readonly List<ChannelMetricType> Metrics = new List<ChannelMetricType>();

		/// <summary>
		/// The blocks of samples, split where the file has no sample.
		/// </summary>
		public List<MathDataBlock> Blocks { get; private set; }

		public void AddSample(string text, string path, int line)
		{
			double value = double.NaN;
			if (text != "-" && !double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
			{
				throw new FormatException(string.Format("{0}({1}): '{2}' is neither a number nor '-'", path, line, text));
			}
			m_values.Add(Name.Quantity == Quantity.UserType || double.IsNaN(value) ? value : UnitsDatabase.Instance.Convert(value, Name.Quantity, Unit, Unit.SI));
			if (!double.IsNaN(value))
			{
				int point = text.IndexOf('.');
				DecimalPlaces = Math.Max(DecimalPlaces, point < 0 ? 0 : text.Length - point - 1);
				Minimum = double.IsNaN(Minimum) ? value : Math.Min(Minimum, value);
				Maximum = double.IsNaN(Maximum) ? value : Math.Max(Maximum, value);
			}
		}

		public void MakeBlocks(long[] times)
		{
			Blocks = new List<MathDataBlock>();
			int start = 0;
			for (int i = 0; i <= m_values.Count; i++)
			{
				if (i < m_values.Count && !double.IsNaN(m_values[i]))
				{
					continue;
				}
				if (i > start)
				{
					long[] blockTimes = new long[i - start];
					Array.Copy(times, start, blockTimes, 0, blockTimes.Length);
					Blocks.Add(new MathDataBlock(new AperiodicTimeArray(blockTimes), m_values.GetRange(start, i - start).ToArray(), false));
				}
				start = i + 1;
			}
		}
	}
}
