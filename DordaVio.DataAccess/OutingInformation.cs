/*
 * Holds the details of one outing as properties that any code can read but only code in the same
 * assembly can set. Each setter stores a value only when it differs from the current one. It then
 * raises that property's own EventHandler event, followed by the shared PropertyChanged event, so
 * direct subscribers and data bindings see the same changes. The constructor stamps the creation
 * time from the local clock and records the local time zone name and UTC offset. The UTC creation
 * time is computed from the stored time and offset rather than kept in a field, so changing either
 * of those also raises its notifications. Attributes group and label the properties for a property
 * grid, and Browsable(false) hides three of them there.
 */
using System;
using System.ComponentModel;

namespace DordaVio.DataAccess
{
	/*
	Contains details about an outing.
	
	This class contains all details information about a particular outing.
	*/
	public sealed class OutingInformation : INotifyPropertyChanged
	{
		/// <summary>
		/// Local wall-clock time at creation, not UTC; the UTC value is derived from it and
		/// m_utcDifference on each read.
		/// </summary>
		DateTime			m_outingCreationTime;
		/// <summary>
		/// Minutes to add to UTC to reach the local time in m_outingCreationTime; for a zone at
		/// UTC+05:30 this holds 330.
		/// </summary>
		int					m_utcDifference;
		string				m_location;
		string				m_name;
		string				m_shortComment;
		string				m_longComment;
		string				m_userComment;
		string				m_systemDetails;
		string				m_id;
		string				m_timeZoneName;
		int					m_sessionNumber;
		int					m_outingNumber;
		int					m_firstSectionNumber;
		int					m_fastSectionNumber;
		int					m_lastSectionNumber;
		bool				m_staticTest;
		string				m_connection;
		bool				m_enabled;
		string				m_source;

		/// <summary>
		/// Internal, so instances can only be made inside this assembly; every field not set here
		/// starts at its default (null strings, zero numbers, false flags).
		/// </summary>
		internal OutingInformation()
		{
			// The round trip through an OLE Automation date rounds away ticks finer than a
			// millisecond, so the stored time equals a value that has been through the same
			// conversion; FromOADate also returns a DateTime whose Kind is Unspecified rather than
			// Local.
			DateTime currentTime				= DateTime.Now;
			m_outingCreationTime				= DateTime.FromOADate(currentTime.ToOADate());

			// StandardName is the zone's standard-time name even while daylight saving is in
			// effect, so it need not describe the offset computed below.
			TimeZone zone						= TimeZone.CurrentTimeZone;
			m_timeZoneName						= zone.StandardName;	
			// The offset is taken for the creation instant, so it includes any daylight-saving
			// shift in force at that moment.
			TimeSpan diff						= zone.GetUtcOffset(m_outingCreationTime);
			// The cast truncates any fractional minutes toward zero.
			m_utcDifference						= (int)diff.TotalMinutes;
		}

		#region Public Properties, INotifyPropertyChanged
		[Category("Outing"), DisplayName("Create date")]
		public DateTime							OutingCreationTime				{ get {return m_outingCreationTime;}
																				// Raises the UTC change as well, because
																				// OutingCreationTimeUtc is computed from this field.
																				internal set 
																				{
																					if ( value != m_outingCreationTime )
																					{
																						m_outingCreationTime	= value;
																						OnOutingCreationTimeChanged();
																						OnOutingCreationTimeUtcChanged();
																					}
																				}
																			}
		public event EventHandler				OutingCreationTimeChanged;

		[DisplayName("UTC create date"), Browsable(false), Category("Outing")]
		public DateTime							OutingCreationTimeUtc			{ get {return m_outingCreationTime.AddMinutes(-m_utcDifference);} }
		public event EventHandler				OutingCreationTimeUtcChanged;
 
		[Browsable(false), Category("Outing"), DisplayName("Time zone")]
		public string							TimeZoneName					{ get {return m_timeZoneName;} 
																				internal set
																				{
																					// For strings, != compares contents, so assigning an
																					// equal string raises nothing, while null and an
																					// empty string count as different.
																					if ( value != m_timeZoneName )
																					{
																						m_timeZoneName = value;
																						OnTimeZoneNameChanged();
																					}
																				}
																			}
		public event EventHandler				TimeZoneNameChanged;
		
		[DisplayName("UTC difference"), Category("Outing"), Browsable(false)]
		public int								UtcDifference					{ get {return m_utcDifference;}
																				// Changing the offset leaves OutingCreationTime and
																				// TimeZoneName untouched; only the derived UTC time
																				// moves, so it is notified as well.
																				internal set
																				{
																					if ( value != m_utcDifference )
																					{
																						m_utcDifference = value;
																						OnUtcDifferenceChanged();
																						OnOutingCreationTimeUtcChanged();
																					}
																				}
																			}
		public event EventHandler				UtcDifferenceChanged;

		/// <summary>
		/// Always true, with no field, setter or change event behind it.
		/// </summary>
		[Category("Outing"), DisplayName("Real-time")]
		public bool								RealTime						{ get {return true;} }	

		[Category("Details")]
		public string							Location						{ get {return m_location;}
																				// The same pattern as the other setters: ignore an
																				// equal value, otherwise store it and then raise the
																				// matching notifications.
																				internal set
																				{
																					if ( value != m_location )
																					{
																						m_location = value;
																						OnLocationChanged();
																					}
																				}
																			}
		public event EventHandler				LocationChanged;
		
		[Category("Details")]
		public string							Name							{ get {return m_name;}
																				internal set
																				{
																					if ( value != m_name )
																					{
																						m_name = value;
																						OnNameChanged();
																					}
																				}
																			}
		public event EventHandler				NameChanged;

		[DisplayName("Short comment"), Category("Comments")]
		public string							ShortComment					{ get {return m_shortComment;}
																				internal set
																				{
																					if ( value != m_shortComment )
																					{
																						m_shortComment = value;
																						OnShortCommentChanged();
																					}
																				}
																			}
		public event EventHandler				ShortCommentChanged;
		
		[DisplayName("Long comment"), Category("Comments")]
		public string							LongComment						{ get {return m_longComment;}
																				internal set
																				{
																					if ( value != m_longComment )
																					{
																						m_longComment = value;
																						OnLongCommentChanged();
																					}
																				}
																			}
		public event EventHandler				LongCommentChanged;

		[DisplayName("User comment"), Category("Comments")]
		public string							UserComment						{ get {return m_userComment;}
																				internal set
																				{
																					if ( value != m_userComment )
																					{
																						m_userComment = value;
																						OnUserCommentChanged();
																					}
																				}
																			}
		public event EventHandler				UserCommentChanged;
		
		[DisplayName("System details"), Category("Comments")]
		public string							SystemDetails					{ get {return m_systemDetails;}
																				internal set
																				{
																					if ( value != m_systemDetails )
																					{
																						m_systemDetails = value;
																						OnSystemDetailsChanged();
																					}
																				}
																			}
		public event EventHandler				SystemDetailsChanged;

		[Category("Details")]
		public string							ID								{ get {return m_id;}
																				// Any string is accepted, including null or empty;
																				// nothing here checks uniqueness.
																				internal set
																				{
																					if ( value != m_id )
																					{
																						m_id = value;
																						OnIDChanged();
																					}
																				}
																			}
		public event EventHandler				IDChanged;

		[Category("Details"), DisplayName("Session number")]
		public int								SessionNumber					{ get {return m_sessionNumber;}
																				// No range checks on this or the other number
																				// properties: any int, including zero or a negative
																				// value, is stored.
																				internal set
																				{
																					if ( value != m_sessionNumber )
																					{
																						m_sessionNumber = value;
																						OnSessionNumberChanged();
																					}
																				}
																			}
		public event EventHandler				SessionNumberChanged;

		[DisplayName("Outing number"), Category("Details")]
		public int								OutingNumber					{ get {return m_outingNumber;}
																				internal set
																				{
																					if ( value != m_outingNumber )
																					{
																						m_outingNumber = value;
																						OnOutingNumberChanged();
																					}
																				}
																			}
		public event EventHandler				OutingNumberChanged;
		
		[DisplayName("First section number"), Category("Details")]
		public int								FirstSectionNumber				{ get {return m_firstSectionNumber;}
																				// Nothing enforces an order between the first, fast
																				// and last section numbers; each is set and notified
																				// on its own.
																				internal set
																				{
																					if ( value != m_firstSectionNumber )
																					{
																						m_firstSectionNumber = value;
																						OnFirstSectionNumberChanged();
																					}
																				}
																			}
		public event EventHandler				FirstSectionNumberChanged;

		[DisplayName("Fast section number"), Category("Details")]
		public int								FastSectionNumber				{ get {return m_fastSectionNumber;}
																				internal set
																				{
																					if ( value != m_fastSectionNumber )
																					{
																						m_fastSectionNumber = value;
																						OnFastSectionNumberChanged();
																					}
																				}
																			}
		public event EventHandler				FastSectionNumberChanged;

		[DisplayName("Last section number"), Category("Details")]
		public int								LastSectionNumber				{ get {return m_lastSectionNumber;}
																				internal set
																				{
																					if ( value != m_lastSectionNumber )
																					{
																						m_lastSectionNumber = value;
																						OnLastSectionNumberChanged();
																					}
																				}
																			}
		public event EventHandler				LastSectionNumberChanged;
		
		[Category("Details"), DisplayName("Static test")]
		public bool								StaticTest						{ get {return m_staticTest;}
																				// For bool and int properties != is a plain value
																				// comparison, so setting true twice raises the
																				// events only once.
																				internal set
																				{
																					if ( value != m_staticTest )
																					{
																						m_staticTest = value;
																						OnStaticTestChanged();
																					}
																				}
																			}
		public event EventHandler				StaticTestChanged;
		
		[Category("Others")]
		public string							Connection						{ get {return m_connection;}
																				internal set
																				{
																					if ( value != m_connection )
																					{
																						m_connection = value;
																						OnConnectionChanged();
																					}
																				}
																			}
		public event EventHandler				ConnectionChanged;
	
		[Category("Others")]
		public bool								Enabled							{ get {return m_enabled;}
																				internal set
																				{
																					if ( value != m_enabled )
																					{
																						m_enabled = value;
																						OnEnabledChanged();
																					}
																				}
																			}
		public event EventHandler				EnabledChanged;
		
		[Category("Others")]
		public string							Source							{ get {return m_source;}
																				internal set
																				{
																					if ( value != m_source )
																					{
																						m_source = value;
																						OnSourceChanged();
																					}
																				}
																			}
		public event EventHandler				SourceChanged;
	
		/// <summary>
		/// Raised after the property's own event by each On...Changed method, carrying the
		/// property's name.
		/// </summary>
		public event	PropertyChangedEventHandler PropertyChanged;
		#endregion

		#region Private Methods
		/// <summary>
		/// Each On...Changed method copies the event to a local before testing it, so a handler
		/// removed on another thread between the test and the call cannot cause a call through
		/// null.
		/// </summary>
		void OnOutingCreationTimeChanged()
		{
			EventHandler e						= OutingCreationTimeChanged;
			if ( e != null ) e(this, EventArgs.Empty);
			
			// This string must equal the property name exactly, because binding code looks the
			// property up by it; renaming the property without this string leaves bound views
			// without updates.
			const String prop					= "OutingCreationTime";
			RaisePropertyChanged(prop);
		}

		/// <summary>
		/// Called from both the OutingCreationTime and UtcDifference setters, since either change
		/// alters the computed UTC value.
		/// </summary>
		void OnOutingCreationTimeUtcChanged()
		{
			EventHandler e						= OutingCreationTimeUtcChanged;
			if ( e != null ) e(this, EventArgs.Empty);
			
			const String prop					= "OutingCreationTimeUtc";
			RaisePropertyChanged(prop);
		}
		
		/// <summary>
		/// TimeZoneName changes raise only their own notifications; the derived UTC time does not
		/// depend on the name.
		/// </summary>
		void OnTimeZoneNameChanged()
		{
			EventHandler e						= TimeZoneNameChanged;
			if ( e != null ) e(this, EventArgs.Empty);
			
			const String prop					= "TimeZoneName";
			RaisePropertyChanged(prop);
		}

		/// <summary>
		/// The setter calls this before OnOutingCreationTimeUtcChanged, so UtcDifference
		/// subscribers hear first.
		/// </summary>
		void OnUtcDifferenceChanged()
		{
			EventHandler e						= UtcDifferenceChanged;
			if ( e != null ) e(this, EventArgs.Empty);
			
			const String prop					= "UtcDifference";
			RaisePropertyChanged(prop);
		}
		
		void OnLocationChanged()
		{
			EventHandler e						= LocationChanged;
			if ( e != null ) e(this, EventArgs.Empty);
			
			const String prop					= "Location";
			RaisePropertyChanged(prop);
		}
		
		void OnNameChanged()
		{
			EventHandler e						= NameChanged;
			if ( e != null ) e(this, EventArgs.Empty);
			
			const String prop					= "Name";
			RaisePropertyChanged(prop);
		}
		
		void OnShortCommentChanged()
		{
			EventHandler e						= ShortCommentChanged;
			if ( e != null ) e(this, EventArgs.Empty);
			
			const String prop					= "ShortComment";
			RaisePropertyChanged(prop);
		}
		
		void OnLongCommentChanged()
		{
			EventHandler e						= LongCommentChanged;
			if ( e != null ) e(this, EventArgs.Empty);
			
			const String prop					= "LongComment";
			RaisePropertyChanged(prop);
		}
		
		void OnUserCommentChanged()
		{
			EventHandler e						= UserCommentChanged;
			if ( e != null ) e(this, EventArgs.Empty);
			
			const String prop					= "UserComment";
			RaisePropertyChanged(prop);
		}
		
		void OnSystemDetailsChanged()
		{
			EventHandler e						= SystemDetailsChanged;
			if ( e != null ) e(this, EventArgs.Empty);
			
			const String prop					= "SystemDetails";
			RaisePropertyChanged(prop);
		}

		/// <summary>
		/// The name passed on is "ID", matching the property as declared.
		/// </summary>
		void OnIDChanged()
		{
			EventHandler e						= IDChanged;
			if ( e != null ) e(this, EventArgs.Empty);
			
			const String prop					= "ID";
			RaisePropertyChanged(prop);
		}
		
		void OnSessionNumberChanged()
		{
			EventHandler e						= SessionNumberChanged;
			if ( e != null ) e(this, EventArgs.Empty);
			
			const String prop					= "SessionNumber";
			RaisePropertyChanged(prop);
		}
		
		void OnOutingNumberChanged()
		{
			EventHandler e						= OutingNumberChanged;
			if ( e != null ) e(this, EventArgs.Empty);
			
			const String prop					= "OutingNumber";
			RaisePropertyChanged(prop);
		}
		
		void OnFirstSectionNumberChanged()
		{
			EventHandler e						= FirstSectionNumberChanged;
			if ( e != null ) e(this, EventArgs.Empty);
			
			const String prop					= "FirstSectionNumber";
			RaisePropertyChanged(prop);
		}
		
		void OnFastSectionNumberChanged()
		{
			EventHandler e						= FastSectionNumberChanged;
			if ( e != null ) e(this, EventArgs.Empty);
			
			const String prop					= "FastSectionNumber";
			RaisePropertyChanged(prop);
		}
		
		void OnLastSectionNumberChanged()
		{
			EventHandler e						= LastSectionNumberChanged;
			if ( e != null ) e(this, EventArgs.Empty);
			
			const String prop					= "LastSectionNumber";
			RaisePropertyChanged(prop);
		}
		
		/// <summary>
		/// Same shape as the others: the specific event first, then PropertyChanged.
		/// </summary>
		void OnStaticTestChanged()
		{
			EventHandler e						= StaticTestChanged;
			if ( e != null ) e(this, EventArgs.Empty);
			
			const String prop					= "StaticTest";
			RaisePropertyChanged(prop);
		}
		
		void OnConnectionChanged()
		{
			EventHandler e						= ConnectionChanged;
			if ( e != null ) e(this, EventArgs.Empty);
			
			const String prop					= "Connection";
			RaisePropertyChanged(prop);
		}
		
		void OnEnabledChanged()
		{
			EventHandler e						= EnabledChanged;
			if ( e != null ) e(this, EventArgs.Empty);
			
			const String prop					= "Enabled";
			RaisePropertyChanged(prop);
		}
		
		/// <summary>
		/// The last of the per-property raisers; a new property needs its own event, raiser method
		/// and name string following this pattern.
		/// </summary>
		void OnSourceChanged()
		{
			EventHandler e						= SourceChanged;
			if ( e != null ) e(this, EventArgs.Empty);
			
			const String prop					= "Source";
			RaisePropertyChanged(prop);
		}

		/// <summary>
		/// The null-conditional call reads the event once, giving the same copy-then-check
		/// protection as the On...Changed methods; a new event-args object is made on each call.
		/// </summary>
		void RaisePropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion
	}
}
