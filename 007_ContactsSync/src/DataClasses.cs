/*
 * Maps a SQL Server database for LINQ to SQL: a DataContext exposes two tables, one scalar
 * function with an argument, one without, and two stored procedures, and entity classes whose
 * attributes tell LINQ to SQL which column each property holds. Callers create a
 * DataClassesDataContext, query Resses or CalenderSyncResourceContactLists, change Ress
 * properties, then call SubmitChanges. Ress raises change events from every setter so the context
 * can record original values and write back the columns that changed.
 * CalenderSyncResourceContactList and GetUserResourceContactListResult are plain row shapes with
 * no change events. The function and procedure wrappers work by reflection on their own
 * attributes, so parameter names, order and types must match the database.
 */
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data;
using System.Reflection;
using System.Linq.Expressions;
using System.ComponentModel;
using System;

namespace ContactsSync
{
	[global::System.Data.Linq.Mapping.DatabaseAttribute(Name="wbMaster")]
	public partial class DataClassesDataContext : System.Data.Linq.DataContext
	{
		
		/// <summary>
		/// Shared by every context instance. An AttributeMappingSource builds the table and column
		/// model from the attributes on these classes rather than from an external mapping file,
		/// and the static field lets all contexts reuse that one model.
		/// </summary>
		private static System.Data.Linq.Mapping.MappingSource mappingSource = new AttributeMappingSource();
		
		#region Extensibility Method Definitions
		/// <summary>
		/// Hook that each constructor calls last. With no implementing part it does nothing;
		/// another part of this partial class may supply a body to configure every new context.
		/// </summary>
		partial void OnCreated();
		#endregion
		
		/// <summary>
		/// Takes the connection string from the application settings entry
		/// wbMasterConnectionString. Engine.Run uses the string overload instead, passing its own
		/// connection string.
		/// </summary>
		public DataClassesDataContext() : 
				base(global::ContactsSync.Properties.Settings.Default.wbMasterConnectionString, mappingSource)
		{
			OnCreated();
		}
		
		/// <summary>
		/// The string goes unchanged to the DataContext base constructor, together with the shared
		/// attribute mapping.
		/// </summary>
		public DataClassesDataContext(string connection) : 
				base(connection, mappingSource)
		{
			OnCreated();
		}
		
		/// <summary>
		/// Uses a connection object the caller supplies instead of building one from a string; the
		/// caller keeps that object.
		/// </summary>
		public DataClassesDataContext(System.Data.IDbConnection connection) : 
				base(connection, mappingSource)
		{
			OnCreated();
		}
		
		/// <summary>
		/// Lets a caller swap in another mapping source in place of the shared attribute one; the
		/// same applies to the overload below.
		/// </summary>
		public DataClassesDataContext(string connection, System.Data.Linq.Mapping.MappingSource mappingSource) : 
				base(connection, mappingSource)
		{
			OnCreated();
		}
		
		public DataClassesDataContext(System.Data.IDbConnection connection, System.Data.Linq.Mapping.MappingSource mappingSource) : 
				base(connection, mappingSource)
		{
			OnCreated();
		}
		
		/// <summary>
		/// Each read calls GetTable, which returns the context's table for Ress. Queries composed
		/// on it, such as the Where in Engine.Run, are translated to SQL and run when enumerated,
		/// and the rows they return are tracked by this context.
		/// </summary>
		public System.Data.Linq.Table<Ress> Resses
		{
			get
			{
				return this.GetTable<Ress>();
			}
		}
		
		/// <summary>
		/// Query access to CalenderSyncResourceContactList rows. That class marks no primary key,
		/// so rows read here are not tracked for updates.
		/// </summary>
		public System.Data.Linq.Table<CalenderSyncResourceContactList> CalenderSyncResourceContactLists
		{
			get
			{
				return this.GetTable<CalenderSyncResourceContactList>();
			}
		}
		
		/// <summary>
		/// IsComposable marks dbo.GetSysVal as a scalar SQL function, so it can also appear inside
		/// a LINQ query; called directly, as here, it runs at once. GetCurrentMethod hands LINQ to
		/// SQL this very method so it can read the Function and Parameter attributes and bind
		/// nameOrNumber to NameOrNumber as nvarchar(255).
		/// </summary>
		[global::System.Data.Linq.Mapping.FunctionAttribute(Name="dbo.GetSysVal", IsComposable=true)]
		public string GetSysVal([global::System.Data.Linq.Mapping.ParameterAttribute(Name="NameOrNumber", DbType="nvarchar(255)")] string nameOrNumber)
		{
			// ReturnValue is an object; the cast gives null when the function returns SQL NULL,
			// and Engine passes some results straight to int.Parse, which throws on null.
			return ((string)(this.ExecuteMethodCall(this, ((MethodInfo)(MethodInfo.GetCurrentMethod())), nameOrNumber).ReturnValue));
		}
		
		/// <summary>
		/// Wraps the stored procedure dbo.GetUserResourceContactList. Both arguments are nullable,
		/// so a caller can send NULL for either, and each result row is turned into a
		/// GetUserResourceContactListResult by column name.
		/// </summary>
		[global::System.Data.Linq.Mapping.FunctionAttribute(Name="dbo.GetUserResourceContactList")]
		public ISingleResult<GetUserResourceContactListResult> GetUserResourceContactList([global::System.Data.Linq.Mapping.ParameterAttribute(Name="UID", DbType="Int")] System.Nullable<int> uID, [global::System.Data.Linq.Mapping.ParameterAttribute(Name="EmployeeId", DbType="Int")] System.Nullable<int> employeeId)
		{
			IExecuteResult result = this.ExecuteMethodCall(this, ((MethodInfo)(MethodInfo.GetCurrentMethod())), uID, employeeId);
			// An ISingleResult reads from the open result and can be enumerated only once; copy it
			// with ToList before reading it a second time.
			return ((ISingleResult<GetUserResourceContactListResult>)(result.ReturnValue));
		}
		
		/// <summary>
		/// Wraps dbo.ConversationsAdd. Parameters passed by ref are in-out: their values go to the
		/// procedure, and whatever it writes back is copied to the caller's variables after the
		/// call.
		/// </summary>
		[global::System.Data.Linq.Mapping.FunctionAttribute(Name="dbo.ConversationsAdd")]
		public int ConversationsAdd([global::System.Data.Linq.Mapping.ParameterAttribute(Name="UID", DbType="Int")] System.Nullable<int> uID, [global::System.Data.Linq.Mapping.ParameterAttribute(Name="Comment", DbType="NVarChar(MAX)")] string comment, [global::System.Data.Linq.Mapping.ParameterAttribute(Name="RefType", DbType="Int")] ref System.Nullable<int> refType, [global::System.Data.Linq.Mapping.ParameterAttribute(Name="RefId", DbType="Int")] ref System.Nullable<int> refId, [global::System.Data.Linq.Mapping.ParameterAttribute(Name="GroupId", DbType="Int")] ref System.Nullable<int> groupId, [global::System.Data.Linq.Mapping.ParameterAttribute(Name="ConversationId", DbType="Int")] ref System.Nullable<int> conversationId, [global::System.Data.Linq.Mapping.ParameterAttribute(Name="IsPrivate", DbType="Bit")] System.Nullable<bool> isPrivate, [global::System.Data.Linq.Mapping.ParameterAttribute(Name="IsDraft", DbType="Bit")] System.Nullable<bool> isDraft, [global::System.Data.Linq.Mapping.ParameterAttribute(Name="ResourceList", DbType="NVarChar(MAX)")] string resourceList, [global::System.Data.Linq.Mapping.ParameterAttribute(Name="IsAutoInserted", DbType="Bit")] System.Nullable<bool> isAutoInserted, [global::System.Data.Linq.Mapping.ParameterAttribute(Name="CodeComment", DbType="NVarChar(128)")] string codeComment, [global::System.Data.Linq.Mapping.ParameterAttribute(Name="Add2ConversationIfExists", DbType="Bit")] System.Nullable<bool> add2ConversationIfExists, [global::System.Data.Linq.Mapping.ParameterAttribute(Name="AuthorShowInInbox", DbType="Bit")] System.Nullable<bool> authorShowInInbox, [global::System.Data.Linq.Mapping.ParameterAttribute(Name="ConvComId", DbType="Int")] ref System.Nullable<int> convComId, [global::System.Data.Linq.Mapping.ParameterAttribute(Name="CreateDate", DbType="DateTime")] System.Nullable<System.DateTime> createDate, [global::System.Data.Linq.Mapping.ParameterAttribute(Name="CreateDateUTC", DbType="DateTime2")] System.Nullable<System.DateTime> createDateUTC, [global::System.Data.Linq.Mapping.ParameterAttribute(Name="UrlLink", DbType="NVarChar(MAX)")] string urlLink, [global::System.Data.Linq.Mapping.ParameterAttribute(Name="UrlTitle", DbType="NVarChar(MAX)")] string urlTitle)
		{
			// Arguments must appear in the same order as the method's parameters, because LINQ to
			// SQL pairs them with the ParameterAttribute entries by position.
			IExecuteResult result = this.ExecuteMethodCall(this, ((MethodInfo)(MethodInfo.GetCurrentMethod())), uID, comment, refType, refId, groupId, conversationId, isPrivate, isDraft, resourceList, isAutoInserted, codeComment, add2ConversationIfExists, authorShowInInbox, convComId, createDate, createDateUTC, urlLink, urlTitle);
			// GetParameterValue takes the zero-based position in the method's parameter list: uID
			// is 0, comment 1, refType 2, refId 3, groupId 4 and conversationId 5; counting on
			// from isPrivate at 6 to authorShowInInbox at 12 puts convComId at 13. Adding or
			// reordering parameters shifts these indexes.
			refType = ((System.Nullable<int>)(result.GetParameterValue(2)));
			refId = ((System.Nullable<int>)(result.GetParameterValue(3)));
			groupId = ((System.Nullable<int>)(result.GetParameterValue(4)));
			conversationId = ((System.Nullable<int>)(result.GetParameterValue(5)));
			convComId = ((System.Nullable<int>)(result.GetParameterValue(13)));
			// This is the procedure's RETURN value, separate from the output parameters read
			// above.
			return ((int)(result.ReturnValue));
		}
		
		/// <summary>
		/// Composable scalar function with no arguments. Its result is nullable, and Engine treats
		/// anything other than true, null included, as not closed.
		/// </summary>
		[global::System.Data.Linq.Mapping.FunctionAttribute(Name="dbo.SystemIsClosed", IsComposable=true)]
		public System.Nullable<bool> SystemIsClosed()
		{
			return ((System.Nullable<bool>)(this.ExecuteMethodCall(this, ((MethodInfo)(MethodInfo.GetCurrentMethod()))).ReturnValue));
		}
	}

	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.Ress")]
	public partial class Ress : INotifyPropertyChanging, INotifyPropertyChanged
	{		
		/// <summary>
		/// One args object reused for every PropertyChanging event. It names no property, so a
		/// listener learns only that this entity is about to change, which is when the DataContext
		/// copies its original values.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		/// <summary>
		/// Backing fields are named in each column's Storage setting. LINQ to SQL writes them
		/// directly when it loads a row, so loading raises no change events and records no edits.
		/// </summary>
		private int _RessID;
		
		private string _RessNavn;
		
		/// <summary>
		/// short matches the SmallInt column, whose range is -32768 to 32767.
		/// </summary>
		private short _RessTypeID;
		
		private string _CalendarImportUser;
		
		private string _CalendarImportPassword;
		
		private string _CalendarImportCalendar;
		
		/// <summary>
		/// Nullable because the DateTime column allows NULL; a NULL reads as null rather than a
		/// default date.
		/// </summary>
		private System.Nullable<System.DateTime> _CalendarImportLastSync;
		
		private System.Nullable<int> _CalendarImportType;
		
		private System.Nullable<int> _CalendarImportSyncAction;
		
		private string _CalenderSyncServerURL;
		
		private System.Nullable<int> _CalendarSyncServerVersion;
		
		private string _CalendarImportLastSyncKey;
		
		private bool _RessAktiv;
		
		private bool _CalenderImportLastSyncSuccessful;
		
		/// <summary>
		/// Decimal(4,2) holds -99.99 to 99.99 with two decimal places, so 5.5 is stored as 5.50 and
		/// 123 does not fit.
		/// </summary>
		private System.Nullable<decimal> _CalendarImportTimeZoneOffset;
		
		/// <summary>
		/// Plain int because the column is NOT NULL. Engine compares it with the configured limit
		/// and increments it on each HTTP 401.
		/// </summary>
		private int _CalendarImportFailedLoginAttemptCount;
		
		private string _ContactSyncKey;
		
		#region Extensibility Method Definitions
		/// <summary>
		/// Each property has a Changing hook that receives the new value before it is stored and a
		/// Changed hook that runs after; without implementing parts they do nothing.
		/// </summary>
		partial void OnCreated();
		partial void OnRessIDChanging(int value);
		partial void OnRessIDChanged();
		partial void OnRessNavnChanging(string value);
		partial void OnRessNavnChanged();
		partial void OnRessTypeIDChanging(short value);
		partial void OnRessTypeIDChanged();
		partial void OnCalendarImportUserChanging(string value);
		partial void OnCalendarImportUserChanged();
		partial void OnCalendarImportPasswordChanging(string value);
		partial void OnCalendarImportPasswordChanged();
		partial void OnCalendarImportCalendarChanging(string value);
		partial void OnCalendarImportCalendarChanged();
		partial void OnCalendarImportLastSyncChanging(System.Nullable<System.DateTime> value);
		partial void OnCalendarImportLastSyncChanged();
		partial void OnCalendarImportTypeChanging(System.Nullable<int> value);
		partial void OnCalendarImportTypeChanged();
		partial void OnCalendarImportSyncActionChanging(System.Nullable<int> value);
		partial void OnCalendarImportSyncActionChanged();
		partial void OnCalenderSyncServerURLChanging(string value);
		partial void OnCalenderSyncServerURLChanged();
		partial void OnCalendarSyncServerVersionChanging(System.Nullable<int> value);
		partial void OnCalendarSyncServerVersionChanged();
		partial void OnCalendarImportLastSyncKeyChanging(string value);
		partial void OnCalendarImportLastSyncKeyChanged();
		partial void OnRessAktivChanging(bool value);
		partial void OnRessAktivChanged();
		partial void OnCalenderImportLastSyncSuccessfulChanging(bool value);
		partial void OnCalenderImportLastSyncSuccessfulChanged();
		partial void OnCalendarImportTimeZoneOffsetChanging(System.Nullable<decimal> value);
		partial void OnCalendarImportTimeZoneOffsetChanged();
		partial void OnCalendarImportFailedLoginAttemptCountChanging(int value);
		partial void OnCalendarImportFailedLoginAttemptCountChanged();
		partial void OnContactSyncKeyChanging(string value);
		partial void OnContactSyncKeyChanged();
		#endregion
		
		/// <summary>
		/// Calls only OnCreated; fields keep their defaults of 0, false or null until set or
		/// loaded.
		/// </summary>
		public Ress()
		{
			OnCreated();
		}
		
		/// <summary>
		/// Identity primary key: the database assigns the value on insert and AutoSync.OnInsert
		/// reads it back into the entity, so a new Ress holds 0 until SubmitChanges.
		/// UpdateCheck.Never keeps this column out of the optimistic concurrency check on updates.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_RessID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true, UpdateCheck=UpdateCheck.Never)]
		public int RessID
		{
			get
			{
				return this._RessID;
			}
			set
			{
				// An equal value returns early, so setting a property to what it already holds
				// raises no events and marks nothing as changed.
				if ((this._RessID != value))
				{
					// The order matters: the Changing hook and PropertyChanging run while the old
					// value is still in place, letting the change tracker copy it, and the Changed
					// notifications follow the assignment.
					this.OnRessIDChanging(value);
					this.SendPropertyChanging();
					this._RessID = value;
					this.SendPropertyChanged("RessID");
					this.OnRessIDChanged();
				}
			}
		}
		
		/// <summary>
		/// NOT NULL text up to 255 characters; CanBeNull=false tells LINQ to SQL that the column
		/// cannot hold null.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_RessNavn", DbType="NVarChar(255) NOT NULL", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public string RessNavn
		{
			get
			{
				return this._RessNavn;
			}
			set
			{
				if ((this._RessNavn != value))
				{
					this.OnRessNavnChanging(value);
					this.SendPropertyChanging();
					this._RessNavn = value;
					this.SendPropertyChanged("RessNavn");
					this.OnRessNavnChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_RessTypeID", DbType="SmallInt NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public short RessTypeID
		{
			get
			{
				return this._RessTypeID;
			}
			set
			{
				if ((this._RessTypeID != value))
				{
					this.OnRessTypeIDChanging(value);
					this.SendPropertyChanging();
					this._RessTypeID = value;
					this.SendPropertyChanged("RessTypeID");
					this.OnRessTypeIDChanged();
				}
			}
		}
		
		/// <summary>
		/// This column and CalendarImportPassword are the two that Engine.Run requires to be
		/// non-null and non-empty before it considers a resource.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CalendarImportUser", DbType="NVarChar(MAX)", UpdateCheck=UpdateCheck.Never)]
		public string CalendarImportUser
		{
			get
			{
				return this._CalendarImportUser;
			}
			set
			{
				if ((this._CalendarImportUser != value))
				{
					this.OnCalendarImportUserChanging(value);
					this.SendPropertyChanging();
					this._CalendarImportUser = value;
					this.SendPropertyChanged("CalendarImportUser");
					this.OnCalendarImportUserChanged();
				}
			}
		}
		
		/// <summary>
		/// Stored as NVarChar(MAX) like the user name; the setter follows the same compare, notify,
		/// assign order as every Ress property.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CalendarImportPassword", DbType="NVarChar(MAX)", UpdateCheck=UpdateCheck.Never)]
		public string CalendarImportPassword
		{
			get
			{
				return this._CalendarImportPassword;
			}
			set
			{
				if ((this._CalendarImportPassword != value))
				{
					this.OnCalendarImportPasswordChanging(value);
					this.SendPropertyChanging();
					this._CalendarImportPassword = value;
					this.SendPropertyChanged("CalendarImportPassword");
					this.OnCalendarImportPasswordChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CalendarImportCalendar", DbType="NVarChar(MAX)", UpdateCheck=UpdateCheck.Never)]
		public string CalendarImportCalendar
		{
			get
			{
				return this._CalendarImportCalendar;
			}
			set
			{
				if ((this._CalendarImportCalendar != value))
				{
					this.OnCalendarImportCalendarChanging(value);
					this.SendPropertyChanging();
					this._CalendarImportCalendar = value;
					this.SendPropertyChanged("CalendarImportCalendar");
					this.OnCalendarImportCalendarChanged();
				}
			}
		}
		
		/// <summary>
		/// For Nullable values, != is true when exactly one side is null or when both hold
		/// different dates, so null to a date and a date to null both count as changes.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CalendarImportLastSync", DbType="DateTime", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<System.DateTime> CalendarImportLastSync
		{
			get
			{
				return this._CalendarImportLastSync;
			}
			set
			{
				if ((this._CalendarImportLastSync != value))
				{
					this.OnCalendarImportLastSyncChanging(value);
					this.SendPropertyChanging();
					this._CalendarImportLastSync = value;
					this.SendPropertyChanged("CalendarImportLastSync");
					this.OnCalendarImportLastSyncChanged();
				}
			}
		}
		
		/// <summary>
		/// Engine casts this to ProviderType to pick a sync provider and reads .Value, so a NULL
		/// here throws InvalidOperationException inside Engine's try block.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CalendarImportType", DbType="Int", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<int> CalendarImportType
		{
			get
			{
				return this._CalendarImportType;
			}
			set
			{
				if ((this._CalendarImportType != value))
				{
					this.OnCalendarImportTypeChanging(value);
					this.SendPropertyChanging();
					this._CalendarImportType = value;
					this.SendPropertyChanged("CalendarImportType");
					this.OnCalendarImportTypeChanged();
				}
			}
		}
		
		/// <summary>
		/// LoginFailed sets this to 0 once the failed-login limit is reached.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CalendarImportSyncAction", DbType="Int", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<int> CalendarImportSyncAction
		{
			get
			{
				return this._CalendarImportSyncAction;
			}
			set
			{
				if ((this._CalendarImportSyncAction != value))
				{
					this.OnCalendarImportSyncActionChanging(value);
					this.SendPropertyChanging();
					this._CalendarImportSyncAction = value;
					this.SendPropertyChanged("CalendarImportSyncAction");
					this.OnCalendarImportSyncActionChanged();
				}
			}
		}
		
		/// <summary>
		/// The ColumnAttribute gives no Name, so the property name is the column name; renaming the
		/// property, including its Calender spelling, changes which column it maps to unless a Name
		/// is added.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CalenderSyncServerURL", DbType="NVarChar(MAX)", UpdateCheck=UpdateCheck.Never)]
		public string CalenderSyncServerURL
		{
			get
			{
				return this._CalenderSyncServerURL;
			}
			set
			{
				if ((this._CalenderSyncServerURL != value))
				{
					this.OnCalenderSyncServerURLChanging(value);
					this.SendPropertyChanging();
					this._CalenderSyncServerURL = value;
					this.SendPropertyChanged("CalenderSyncServerURL");
					this.OnCalenderSyncServerURLChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CalendarSyncServerVersion", DbType="Int", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<int> CalendarSyncServerVersion
		{
			get
			{
				return this._CalendarSyncServerVersion;
			}
			set
			{
				if ((this._CalendarSyncServerVersion != value))
				{
					this.OnCalendarSyncServerVersionChanging(value);
					this.SendPropertyChanging();
					this._CalendarSyncServerVersion = value;
					this.SendPropertyChanged("CalendarSyncServerVersion");
					this.OnCalendarSyncServerVersionChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CalendarImportLastSyncKey", DbType="NVarChar(MAX)", UpdateCheck=UpdateCheck.Never)]
		public string CalendarImportLastSyncKey
		{
			get
			{
				return this._CalendarImportLastSyncKey;
			}
			set
			{
				if ((this._CalendarImportLastSyncKey != value))
				{
					this.OnCalendarImportLastSyncKeyChanging(value);
					this.SendPropertyChanging();
					this._CalendarImportLastSyncKey = value;
					this.SendPropertyChanged("CalendarImportLastSyncKey");
					this.OnCalendarImportLastSyncKeyChanged();
				}
			}
		}
		
		/// <summary>
		/// Engine.Run keeps only resources where this is true.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_RessAktiv", DbType="Bit NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public bool RessAktiv
		{
			get
			{
				return this._RessAktiv;
			}
			set
			{
				if ((this._RessAktiv != value))
				{
					this.OnRessAktivChanging(value);
					this.SendPropertyChanging();
					this._RessAktiv = value;
					this.SendPropertyChanged("RessAktiv");
					this.OnRessAktivChanged();
				}
			}
		}
		
		/// <summary>
		/// NOT NULL bit, so a plain bool with no null state.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CalenderImportLastSyncSuccessful", DbType="Bit NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public bool CalenderImportLastSyncSuccessful
		{
			get
			{
				return this._CalenderImportLastSyncSuccessful;
			}
			set
			{
				if ((this._CalenderImportLastSyncSuccessful != value))
				{
					this.OnCalenderImportLastSyncSuccessfulChanging(value);
					this.SendPropertyChanging();
					this._CalenderImportLastSyncSuccessful = value;
					this.SendPropertyChanged("CalenderImportLastSyncSuccessful");
					this.OnCalenderImportLastSyncSuccessfulChanged();
				}
			}
		}
		
		/// <summary>
		/// Unlike most Ress columns, this one sets no UpdateCheck, so it defaults to Always: its
		/// original value joins the WHERE clause of an UPDATE, and if another writer changed it
		/// since the row was read, SubmitChanges reports a change conflict.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CalendarImportTimeZoneOffset", DbType="Decimal(4,2)")]
		public System.Nullable<decimal> CalendarImportTimeZoneOffset
		{
			get
			{
				return this._CalendarImportTimeZoneOffset;
			}
			set
			{
				if ((this._CalendarImportTimeZoneOffset != value))
				{
					this.OnCalendarImportTimeZoneOffsetChanging(value);
					this.SendPropertyChanging();
					this._CalendarImportTimeZoneOffset = value;
					this.SendPropertyChanged("CalendarImportTimeZoneOffset");
					this.OnCalendarImportTimeZoneOffsetChanged();
				}
			}
		}
		
		/// <summary>
		/// Incremented by LoginFailed and saved by the SubmitChanges in Engine's finally block; Run
		/// skips a resource once this reaches the configured limit.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CalendarImportFailedLoginAttemptCount", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int CalendarImportFailedLoginAttemptCount
		{
			get
			{
				return this._CalendarImportFailedLoginAttemptCount;
			}
			set
			{
				if ((this._CalendarImportFailedLoginAttemptCount != value))
				{
					this.OnCalendarImportFailedLoginAttemptCountChanging(value);
					this.SendPropertyChanging();
					this._CalendarImportFailedLoginAttemptCount = value;
					this.SendPropertyChanged("CalendarImportFailedLoginAttemptCount");
					this.OnCalendarImportFailedLoginAttemptCountChanged();
				}
			}
		}
		
		/// <summary>
		/// Also sets no UpdateCheck, so like the time zone offset it takes part in the concurrency
		/// check on update.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ContactSyncKey", DbType="NVARCHAR(MAX)")]
		public string ContactSyncKey
		{
			get
			{
				return this._ContactSyncKey;
			}
			set
			{
				if ((this._ContactSyncKey != value))
				{
					this.OnContactSyncKeyChanging(value);
					this.SendPropertyChanging();
					this._ContactSyncKey = value;
					this.SendPropertyChanged("ContactSyncKey");
					this.OnContactSyncKeyChanged();
				}
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Raises the event only when it has a subscriber; a DataContext subscribes when it begins
		/// tracking the entity, so an untracked Ress changes silently.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		/// <summary>
		/// Builds a new args object per call carrying the property name, unlike the shared
		/// PropertyChanging args; virtual, so a subclass can extend notification.
		/// </summary>
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
	
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.CalenderSyncResourceContactList")]
	public partial class CalenderSyncResourceContactList
	{		
		/// <summary>
		/// Row shape for dbo.CalenderSyncResourceContactList. No column is marked IsPrimaryKey, so
		/// LINQ to SQL does not track these objects or write changes to them, and the setters raise
		/// no events.
		/// </summary>
		private int _ResourceId;
		
		private string _ResourceName;
		
		private string _PostTitle;
		
		/// <summary>
		/// SmallInt NOT NULL, hence short rather than a nullable type.
		/// </summary>
		private short _ResourceTypeId;
		
		private string _CompanyName;
		
		private string _CompanyTelephone;
		
		private string _Telephone1;
		
		private string _Telephone2;
		
		private string _MobilePhone;
		
		private string _WebAddress;
		
		private string _Email;
		
		/// <summary>
		/// Besides ResourceLastUpdated, this is the class's only nullable value type; a NULL reads
		/// as null, not 0.
		/// </summary>
		private System.Nullable<int> _Sex;
		
		private string _LinkedInURI;
		
		private string _SkypeAddress;
		
		private string _TwitterAddress;
		
		private string _FaceBookAddress;
		
		private string _GooglePlusAddress;
		
		private string _YouTubeChannelAddress;
		
		private string _CompanyAddressLine1;
		
		private string _CompanyAddressLine2;
		
		private string _CompanyPostCode;
		
		private string _CompanyCity;
		
		private string _CompanyCountry;
		
		private string _BusinessCode;
		
		private string _BusinessName;
		
		private System.Nullable<System.DateTime> _ResourceLastUpdated;
		
		/// <summary>
		/// LINQ to SQL uses this parameterless constructor to create one object per row before
		/// filling the backing fields.
		/// </summary>
		public CalenderSyncResourceContactList()
		{
		}
		
		/// <summary>
		/// NOT NULL Int; it carries no key role in this mapping.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ResourceId", DbType="Int NOT NULL")]
		public int ResourceId
		{
			get
			{
				return this._ResourceId;
			}
			set
			{
				// No notification follows, so the inequality check changes nothing observable;
				// assigning the same value again has the same result.
				if ((this._ResourceId != value))
				{
					this._ResourceId = value;
				}
			}
		}
		
		/// <summary>
		/// NOT NULL with CanBeNull=false; the only required text column in this class.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ResourceName", DbType="NVarChar(255) NOT NULL", CanBeNull=false)]
		public string ResourceName
		{
			get
			{
				return this._ResourceName;
			}
			set
			{
				if ((this._ResourceName != value))
				{
					this._ResourceName = value;
				}
			}
		}
		
		/// <summary>
		/// The DbType lengths, 200 here and 255 or MAX elsewhere, describe the database columns;
		/// the setters do not check them.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PostTitle", DbType="NVarChar(200)")]
		public string PostTitle
		{
			get
			{
				return this._PostTitle;
			}
			set
			{
				if ((this._PostTitle != value))
				{
					this._PostTitle = value;
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ResourceTypeId", DbType="SmallInt NOT NULL")]
		public short ResourceTypeId
		{
			get
			{
				return this._ResourceTypeId;
			}
			set
			{
				if ((this._ResourceTypeId != value))
				{
					this._ResourceTypeId = value;
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CompanyName", DbType="NVarChar(255)")]
		public string CompanyName
		{
			get
			{
				return this._CompanyName;
			}
			set
			{
				if ((this._CompanyName != value))
				{
					this._CompanyName = value;
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CompanyTelephone", DbType="NVarChar(255)")]
		public string CompanyTelephone
		{
			get
			{
				return this._CompanyTelephone;
			}
			set
			{
				if ((this._CompanyTelephone != value))
				{
					this._CompanyTelephone = value;
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Telephone1", DbType="NVarChar(255)")]
		public string Telephone1
		{
			get
			{
				return this._Telephone1;
			}
			set
			{
				if ((this._Telephone1 != value))
				{
					this._Telephone1 = value;
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Telephone2", DbType="NVarChar(255)")]
		public string Telephone2
		{
			get
			{
				return this._Telephone2;
			}
			set
			{
				if ((this._Telephone2 != value))
				{
					this._Telephone2 = value;
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MobilePhone", DbType="NVarChar(255)")]
		public string MobilePhone
		{
			get
			{
				return this._MobilePhone;
			}
			set
			{
				if ((this._MobilePhone != value))
				{
					this._MobilePhone = value;
				}
			}
		}
		
		/// <summary>
		/// MAX columns, like this one and the profile address columns below, have no length limit
		/// in the mapping.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_WebAddress", DbType="NVarChar(MAX)")]
		public string WebAddress
		{
			get
			{
				return this._WebAddress;
			}
			set
			{
				if ((this._WebAddress != value))
				{
					this._WebAddress = value;
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Email", DbType="NVarChar(255)")]
		public string Email
		{
			get
			{
				return this._Email;
			}
			set
			{
				if ((this._Email != value))
				{
					this._Email = value;
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Sex", DbType="Int")]
		public System.Nullable<int> Sex
		{
			get
			{
				return this._Sex;
			}
			set
			{
				if ((this._Sex != value))
				{
					this._Sex = value;
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_LinkedInURI", DbType="NVarChar(MAX)")]
		public string LinkedInURI
		{
			get
			{
				return this._LinkedInURI;
			}
			set
			{
				if ((this._LinkedInURI != value))
				{
					this._LinkedInURI = value;
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SkypeAddress", DbType="NVarChar(MAX)")]
		public string SkypeAddress
		{
			get
			{
				return this._SkypeAddress;
			}
			set
			{
				if ((this._SkypeAddress != value))
				{
					this._SkypeAddress = value;
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_TwitterAddress", DbType="NVarChar(MAX)")]
		public string TwitterAddress
		{
			get
			{
				return this._TwitterAddress;
			}
			set
			{
				if ((this._TwitterAddress != value))
				{
					this._TwitterAddress = value;
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_FaceBookAddress", DbType="NVarChar(MAX)")]
		public string FaceBookAddress
		{
			get
			{
				return this._FaceBookAddress;
			}
			set
			{
				if ((this._FaceBookAddress != value))
				{
					this._FaceBookAddress = value;
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_GooglePlusAddress", DbType="NVarChar(MAX)")]
		public string GooglePlusAddress
		{
			get
			{
				return this._GooglePlusAddress;
			}
			set
			{
				if ((this._GooglePlusAddress != value))
				{
					this._GooglePlusAddress = value;
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_YouTubeChannelAddress", DbType="NVarChar(MAX)")]
		public string YouTubeChannelAddress
		{
			get
			{
				return this._YouTubeChannelAddress;
			}
			set
			{
				if ((this._YouTubeChannelAddress != value))
				{
					this._YouTubeChannelAddress = value;
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CompanyAddressLine1", DbType="NVarChar(255)")]
		public string CompanyAddressLine1
		{
			get
			{
				return this._CompanyAddressLine1;
			}
			set
			{
				if ((this._CompanyAddressLine1 != value))
				{
					this._CompanyAddressLine1 = value;
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CompanyAddressLine2", DbType="NVarChar(255)")]
		public string CompanyAddressLine2
		{
			get
			{
				return this._CompanyAddressLine2;
			}
			set
			{
				if ((this._CompanyAddressLine2 != value))
				{
					this._CompanyAddressLine2 = value;
				}
			}
		}
		
		/// <summary>
		/// Kept as NVarChar(50) text, so leading zeros and letters in a postcode are kept.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CompanyPostCode", DbType="NVarChar(50)")]
		public string CompanyPostCode
		{
			get
			{
				return this._CompanyPostCode;
			}
			set
			{
				if ((this._CompanyPostCode != value))
				{
					this._CompanyPostCode = value;
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CompanyCity", DbType="NVarChar(200)")]
		public string CompanyCity
		{
			get
			{
				return this._CompanyCity;
			}
			set
			{
				if ((this._CompanyCity != value))
				{
					this._CompanyCity = value;
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CompanyCountry", DbType="NVarChar(255)")]
		public string CompanyCountry
		{
			get
			{
				return this._CompanyCountry;
			}
			set
			{
				if ((this._CompanyCountry != value))
				{
					this._CompanyCountry = value;
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_BusinessCode", DbType="NVarChar(128)")]
		public string BusinessCode
		{
			get
			{
				return this._BusinessCode;
			}
			set
			{
				if ((this._BusinessCode != value))
				{
					this._BusinessCode = value;
				}
			}
		}
		
		/// <summary>
		/// Limited to 254 characters, against 128 for BusinessCode above.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_BusinessName", DbType="NVarChar(254)")]
		public string BusinessName
		{
			get
			{
				return this._BusinessName;
			}
			set
			{
				if ((this._BusinessName != value))
				{
					this._BusinessName = value;
				}
			}
		}
		
		/// <summary>
		/// Nullable DateTime: a NULL in the database reads as null.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ResourceLastUpdated", DbType="DateTime")]
		public System.Nullable<System.DateTime> ResourceLastUpdated
		{
			get
			{
				return this._ResourceLastUpdated;
			}
			set
			{
				if ((this._ResourceLastUpdated != value))
				{
					this._ResourceLastUpdated = value;
				}
			}
		}
	}
	
	public partial class GetUserResourceContactListResult
	{
		/// <summary>
		/// Row shape for the result of GetUserResourceContactList. It has no TableAttribute, so it
		/// maps no table, and LINQ to SQL fills ResourceId from the result column of the same name;
		/// other result columns are not mapped.
		/// </summary>
		private int _ResourceId;
		
		/// <summary>
		/// LINQ to SQL calls this to create one object per result row.
		/// </summary>
		public GetUserResourceContactListResult()
		{
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ResourceId", DbType="Int NOT NULL")]
		public int ResourceId
		{
			get
			{
				return this._ResourceId;
			}
			set
			{
				if ((this._ResourceId != value))
				{
					this._ResourceId = value;
				}
			}
		}
	}
}
#pragma warning restore 1591
