/*
 * Defines the abstract model of an outing, the factory that opens outings, the file kinds a
 * factory offers and the dictionary of an outing's standard properties. Outing exposes its blobs
 * and constants through two explicit IDataFactory implementations, and each of them routes keys,
 * lookups, state, availability, icons and change events to protected abstract members that a
 * subclass supplies. Every event uses the same custom accessors: adding a handler calls the
 * Subscribe hook, and removing a handler that was attached calls Unsubscribe, so a subclass can
 * attach to its source only while someone listens. Outing, OutingFactory and OutingProperties
 * share one Dispose pattern, in which the public Dispose calls the overridable Dispose(true).
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;

namespace DordaVio.DataAnalysis
{
	/// <summary>
	/// A loaded outing (a logged data file or a live stream).
	/// </summary>
	public abstract class Outing : IDisposable, IDataFactory<string, Blob, byte[]>, IDataFactory<string, Constant, double>
	{
		/// <summary>
		/// The identity and the content of the outing all come from the subclass; Source is a
		/// string and Type a Guid, the same kinds of value that the factory overloads taking a
		/// source and a type accept.
		/// </summary>
		public abstract string Source { get; }
		public abstract Guid Type { get; }
		public abstract string Caption { get; }
		public abstract bool ReplaceProperties { get; }
		/// <summary>
		/// DataSelection is the only member here with a setter, so callers can change which data is
		/// selected on a loaded outing.
		/// </summary>
		public abstract DataSelection DataSelection { get; set; }
		public abstract OutingProperties Properties { get; }
		public abstract LapMarkers LapMarkers { get; }
		public abstract StatusChannelDefinitions StatusChannelDefinitions { get; }

		/// <summary>
		/// Reads the outing from its source again.
		/// </summary>
		public abstract void Refresh();

		/// <summary>
		/// These members are protected, so outside code reaches blobs and constants only through
		/// the two IDataFactory interfaces; the explicit implementations below forward to them one
		/// to one, with the blob or constant name as the key.
		/// </summary>
		protected abstract ReadOnlyCollection<string> BlobNames { get; }
		protected abstract ReadOnlyCollection<string> ConstantNames { get; }
		protected abstract Blob GetBlob(string key);
		protected abstract Constant GetConstant(string key);
		protected abstract bool ContainsBlob(string key);
		protected abstract bool ContainsConstant(string key);
		protected abstract DataState GetBlobState(string key);
		protected abstract DataState GetConstantState(string key);
		protected abstract DataAvailability GetBlobAvailability(string key);
		protected abstract DataAvailability GetConstantAvailability(string key);
		protected abstract Icon GetBlobIcon(string key);
		protected abstract Icon GetConstantIcon(string key);

		private EventHandler m_terminating;
		/// <summary>
		/// Each add calls Subscribe, even if the same handler is already attached, so a subclass
		/// that counts calls sees one per add.
		/// </summary>
		public event EventHandler Terminating
		{
			add { m_terminating += value; Subscribe(); }
			// Unsubscribe runs only when the removal changed the delegate; removing a handler that
			// was never added leaves the same reference in place and skips the call, which keeps
			// it matched against Subscribe.
			remove { var before = m_terminating; m_terminating -= value; if (!ReferenceEquals(before, m_terminating)) Unsubscribe(); }
		}
		protected virtual void OnTerminating(EventArgs e)
		{
			// The field is copied to a local first, so a handler removed on another thread between
			// the null check and the call cannot leave a null delegate to invoke.
			EventHandler handler = m_terminating;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_informationChanged;
		public event EventHandler InformationChanged
		{
			add { m_informationChanged += value; Subscribe(); }
			remove { var before = m_informationChanged; m_informationChanged -= value; if (!ReferenceEquals(before, m_informationChanged)) Unsubscribe(); }
		}
		protected virtual void OnInformationChanged(EventArgs e)
		{
			EventHandler handler = m_informationChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_statusChannelDefinitionsChanged;
		public event EventHandler StatusChannelDefinitionsChanged
		{
			add { m_statusChannelDefinitionsChanged += value; Subscribe(); }
			remove { var before = m_statusChannelDefinitionsChanged; m_statusChannelDefinitionsChanged -= value; if (!ReferenceEquals(before, m_statusChannelDefinitionsChanged)) Unsubscribe(); }
		}
		protected virtual void OnStatusChannelDefinitionsChanged(EventArgs e)
		{
			EventHandler handler = m_statusChannelDefinitionsChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		/// <summary>
		/// The per-name events carry NamesChangedEventArgs&lt;string&gt;, which names the blobs or
		/// constants affected; they use the same accessors and raising pattern as Terminating.
		/// </summary>
		private EventHandler<NamesChangedEventArgs<string>> m_blobIconsChanged;
		public event EventHandler<NamesChangedEventArgs<string>> BlobIconsChanged
		{
			add { m_blobIconsChanged += value; Subscribe(); }
			remove { var before = m_blobIconsChanged; m_blobIconsChanged -= value; if (!ReferenceEquals(before, m_blobIconsChanged)) Unsubscribe(); }
		}
		protected virtual void OnBlobIconsChanged(NamesChangedEventArgs<string> e)
		{
			EventHandler<NamesChangedEventArgs<string>> handler = m_blobIconsChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler<NamesChangedEventArgs<string>> m_constantIconsChanged;
		public event EventHandler<NamesChangedEventArgs<string>> ConstantIconsChanged
		{
			add { m_constantIconsChanged += value; Subscribe(); }
			remove { var before = m_constantIconsChanged; m_constantIconsChanged -= value; if (!ReferenceEquals(before, m_constantIconsChanged)) Unsubscribe(); }
		}
		protected virtual void OnConstantIconsChanged(NamesChangedEventArgs<string> e)
		{
			EventHandler<NamesChangedEventArgs<string>> handler = m_constantIconsChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		/// <summary>
		/// Only a subclass can raise these events, through the protected virtual On methods, for
		/// example after Refresh finds new or missing names.
		/// </summary>
		private EventHandler<NamesChangedEventArgs<string>> m_blobsAdded;
		public event EventHandler<NamesChangedEventArgs<string>> BlobsAdded
		{
			add { m_blobsAdded += value; Subscribe(); }
			remove { var before = m_blobsAdded; m_blobsAdded -= value; if (!ReferenceEquals(before, m_blobsAdded)) Unsubscribe(); }
		}
		protected virtual void OnBlobsAdded(NamesChangedEventArgs<string> e)
		{
			EventHandler<NamesChangedEventArgs<string>> handler = m_blobsAdded;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler<NamesChangedEventArgs<string>> m_blobsRemoved;
		public event EventHandler<NamesChangedEventArgs<string>> BlobsRemoved
		{
			add { m_blobsRemoved += value; Subscribe(); }
			remove { var before = m_blobsRemoved; m_blobsRemoved -= value; if (!ReferenceEquals(before, m_blobsRemoved)) Unsubscribe(); }
		}
		protected virtual void OnBlobsRemoved(NamesChangedEventArgs<string> e)
		{
			EventHandler<NamesChangedEventArgs<string>> handler = m_blobsRemoved;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler<NamesChangedEventArgs<string>> m_blobsStatusChanged;
		public event EventHandler<NamesChangedEventArgs<string>> BlobsStatusChanged
		{
			add { m_blobsStatusChanged += value; Subscribe(); }
			remove { var before = m_blobsStatusChanged; m_blobsStatusChanged -= value; if (!ReferenceEquals(before, m_blobsStatusChanged)) Unsubscribe(); }
		}
		protected virtual void OnBlobsStatusChanged(NamesChangedEventArgs<string> e)
		{
			EventHandler<NamesChangedEventArgs<string>> handler = m_blobsStatusChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler<NamesChangedEventArgs<string>> m_constantsAdded;
		public event EventHandler<NamesChangedEventArgs<string>> ConstantsAdded
		{
			add { m_constantsAdded += value; Subscribe(); }
			remove { var before = m_constantsAdded; m_constantsAdded -= value; if (!ReferenceEquals(before, m_constantsAdded)) Unsubscribe(); }
		}
		protected virtual void OnConstantsAdded(NamesChangedEventArgs<string> e)
		{
			EventHandler<NamesChangedEventArgs<string>> handler = m_constantsAdded;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler<NamesChangedEventArgs<string>> m_constantsRemoved;
		public event EventHandler<NamesChangedEventArgs<string>> ConstantsRemoved
		{
			add { m_constantsRemoved += value; Subscribe(); }
			remove { var before = m_constantsRemoved; m_constantsRemoved -= value; if (!ReferenceEquals(before, m_constantsRemoved)) Unsubscribe(); }
		}
		protected virtual void OnConstantsRemoved(NamesChangedEventArgs<string> e)
		{
			EventHandler<NamesChangedEventArgs<string>> handler = m_constantsRemoved;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler<NamesChangedEventArgs<string>> m_constantsStatusChanged;
		public event EventHandler<NamesChangedEventArgs<string>> ConstantsStatusChanged
		{
			add { m_constantsStatusChanged += value; Subscribe(); }
			remove { var before = m_constantsStatusChanged; m_constantsStatusChanged -= value; if (!ReferenceEquals(before, m_constantsStatusChanged)) Unsubscribe(); }
		}
		protected virtual void OnConstantsStatusChanged(NamesChangedEventArgs<string> e)
		{
			EventHandler<NamesChangedEventArgs<string>> handler = m_constantsStatusChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}


		#region The outing as a factory of its blobs and constants

		/// <summary>
		/// The blob factory is keyed by name and declares byte[] as its value type; each member
		/// passes the key unchanged to the matching blob method.
		/// </summary>
		ReadOnlyCollection<string> IDataFactory<string, Blob, byte[]>.Keys { get { return BlobNames; } }
		bool IDataFactory<string, Blob, byte[]>.Contains(string key) { return ContainsBlob(key); }
		Blob IDataFactory<string, Blob, byte[]>.GetData(string key) { return GetBlob(key); }
		Icon IDataFactory<string, Blob, byte[]>.GetIcon(string key) { return GetBlobIcon(key); }
		DataState IDataFactory<string, Blob, byte[]>.GetState(string key) { return GetBlobState(key); }
		DataAvailability IDataFactory<string, Blob, byte[]>.GetAvailability(string key) { return GetBlobAvailability(key); }
		/// <summary>
		/// The interface events forward to the public events instead of touching the fields, so the
		/// Subscribe and Unsubscribe hooks run the same way however a handler is attached, and a
		/// handler added through one route can be removed through the other.
		/// </summary>
		event EventHandler<NamesChangedEventArgs<string>> IDataFactory<string, Blob, byte[]>.Added { add { BlobsAdded += value; } remove { BlobsAdded -= value; } }
		event EventHandler<NamesChangedEventArgs<string>> IDataFactory<string, Blob, byte[]>.Removed { add { BlobsRemoved += value; } remove { BlobsRemoved -= value; } }
		event EventHandler<NamesChangedEventArgs<string>> IDataFactory<string, Blob, byte[]>.IconsChanged { add { BlobIconsChanged += value; } remove { BlobIconsChanged -= value; } }
		event EventHandler<NamesChangedEventArgs<string>> IDataFactory<string, Blob, byte[]>.StatusChanged { add { BlobsStatusChanged += value; } remove { BlobsStatusChanged -= value; } }

		/// <summary>
		/// The constant factory mirrors the blob factory, with double as its value type and the
		/// constant members as targets.
		/// </summary>
		ReadOnlyCollection<string> IDataFactory<string, Constant, double>.Keys { get { return ConstantNames; } }
		bool IDataFactory<string, Constant, double>.Contains(string key) { return ContainsConstant(key); }
		Constant IDataFactory<string, Constant, double>.GetData(string key) { return GetConstant(key); }
		Icon IDataFactory<string, Constant, double>.GetIcon(string key) { return GetConstantIcon(key); }
		DataState IDataFactory<string, Constant, double>.GetState(string key) { return GetConstantState(key); }
		DataAvailability IDataFactory<string, Constant, double>.GetAvailability(string key) { return GetConstantAvailability(key); }
		event EventHandler<NamesChangedEventArgs<string>> IDataFactory<string, Constant, double>.Added { add { ConstantsAdded += value; } remove { ConstantsAdded -= value; } }
		event EventHandler<NamesChangedEventArgs<string>> IDataFactory<string, Constant, double>.Removed { add { ConstantsRemoved += value; } remove { ConstantsRemoved -= value; } }
		event EventHandler<NamesChangedEventArgs<string>> IDataFactory<string, Constant, double>.IconsChanged { add { ConstantIconsChanged += value; } remove { ConstantIconsChanged -= value; } }
		event EventHandler<NamesChangedEventArgs<string>> IDataFactory<string, Constant, double>.StatusChanged { add { ConstantsStatusChanged += value; } remove { ConstantsStatusChanged -= value; } }
		#endregion

		/// <summary>
		/// Called each time a handler is added to one of this object's events; an implementation
		/// connects to its source's notifications on the first call.
		/// </summary>
		protected virtual void Subscribe()
		{
		}

		/// <summary>
		/// Called each time a handler is taken off an event; balances <see cref="Subscribe"/>.
		/// </summary>
		protected virtual void Unsubscribe()
		{
		}

		/// <summary>
		/// Dispose(true) marks a call from user code; SuppressFinalize then tells the garbage
		/// collector that no finalizer needs to run for this object.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Override this to release what the subclass holds; disposing is true when the call comes
		/// from Dispose.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
		}
	}

	/// <summary>
	/// An outing that is fed live.
	/// </summary>
	public interface IRealtimeOuting
	{
		bool IsConnected { get; }
	}

	/// <summary>
	/// A kind of outing file an <see cref="OutingFactory"/> opens.
	/// </summary>
	public class OutingFileType
	{
		/// <summary>
		/// The arguments are stored as given, with no check, and the setters are private, so an
		/// instance never changes after construction.
		/// </summary>
		public OutingFileType(string fileExtension, string description, Guid guid)
		{
			FileExtension = fileExtension;
			Description = description;
			Guid = guid;
		}

		public string FileExtension { get; private set; }

		public string Description { get; private set; }

		public Guid Guid { get; private set; }
	}

	/// <summary>
	/// Opens outings from their sources.
	/// </summary>
	public abstract class OutingFactory : IDisposable
	{
		/// <summary>
		/// Lists the file kinds this factory can open, each with its extension, description and
		/// Guid.
		/// </summary>
		public abstract ReadOnlyCollection<OutingFileType> Types { get; }

		/// <summary>
		/// An outing is opened either from a file name alone or from a source string plus a type
		/// Guid; the overloads without replaceProperties leave that choice to the implementation.
		/// </summary>
		public abstract Outing GetOuting(string fileName);

		public abstract Outing GetOuting(string fileName, bool replaceProperties);

		public abstract Outing GetOuting(string source, Guid type);

		public abstract Outing GetOuting(string source, Guid type, bool replaceProperties);

		/// <summary>
		/// Called each time a handler is added to one of this object's events; an implementation
		/// connects to its source's notifications on the first call.
		/// </summary>
		protected virtual void Subscribe()
		{
		}

		/// <summary>
		/// Called each time a handler is taken off an event; balances <see cref="Subscribe"/>.
		/// </summary>
		protected virtual void Unsubscribe()
		{
		}

		/// <summary>
		/// Same Dispose pattern as Outing: subclasses override Dispose(bool), not this method.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
		}
	}

	/// <summary>
	/// The standard properties of an outing (driver, track, dates...).
	/// </summary>
	public abstract class OutingProperties : DataDictionary<StandardOutingProperty, object>, IDisposable
	{
		/// <summary>
		/// The name a user sees for a standard property: its words split at the capitals.
		/// </summary>
		public static string GetStandardPropertyDisplayName(StandardOutingProperty property)
		{
			// The name mapping is done entirely by PropertyNames.DisplayName; this method only
			// exposes it on the properties type.
			return PropertyNames.DisplayName(property);
		}

		/// <summary>
		/// The events here use the same add and remove logic as Outing, but they drive this class's
		/// own Subscribe and Unsubscribe hooks, independent of the outing that owns the properties.
		/// </summary>
		private EventHandler m_propertiesChanged;
		public event EventHandler PropertiesChanged
		{
			add { m_propertiesChanged += value; Subscribe(); }
			remove { var before = m_propertiesChanged; m_propertiesChanged -= value; if (!ReferenceEquals(before, m_propertiesChanged)) Unsubscribe(); }
		}
		protected virtual void OnPropertiesChanged(EventArgs e)
		{
			EventHandler handler = m_propertiesChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_terminating;
		public event EventHandler Terminating
		{
			add { m_terminating += value; Subscribe(); }
			remove { var before = m_terminating; m_terminating -= value; if (!ReferenceEquals(before, m_terminating)) Unsubscribe(); }
		}
		protected virtual void OnTerminating(EventArgs e)
		{
			EventHandler handler = m_terminating;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		/// <summary>
		/// Called each time a handler is added to one of this object's events; an implementation
		/// connects to its source's notifications on the first call.
		/// </summary>
		protected virtual void Subscribe()
		{
		}

		/// <summary>
		/// Called each time a handler is taken off an event; balances <see cref="Subscribe"/>.
		/// </summary>
		protected virtual void Unsubscribe()
		{
		}

		/// <summary>
		/// Same Dispose pattern as Outing; an implementation releases its resources in an override
		/// of Dispose(bool).
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
		}
	}
}
