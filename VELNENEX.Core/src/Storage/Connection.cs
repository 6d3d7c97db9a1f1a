using System;
using System.Collections.Generic;
using VELNENEX.Core.Storage.Message;

namespace VELNENEX.Core.Storage
{
	/// <summary>
	/// Server-side record of one connected client (listed under the ConnectionManager). It holds the
	/// logged-in user and the objects whose header or body the client has fetched, so that
	/// modifications are only pushed to clients that hold the object.
	/// </summary>
	public class Connection : Object
	{
		public static readonly ObjectID _ClassID = new ObjectID("0AC0AC0A-C0AC-0BEC-0002-000000000270");

		public static readonly Guid _fieldID_User = new Guid("0AC0AC0A-C0AC-0BEC-0270-000000000001");
		public static readonly Guid _fieldID_Source = new Guid("0AC0AC0A-C0AC-0BEC-0270-000000000002");
		public static readonly Guid _fieldID_SourceName = new Guid("0AC0AC0A-C0AC-0BEC-0270-000000000003");

		private IValueProperty<ObjectID> _m_prop_User;
		private IValueProperty<string> _m_prop_Source;
		private IValueProperty<string> _m_prop_SourceName;

		private readonly HashSet<ObjectID> m_HasInterestOnHeader = new HashSet<ObjectID>();
		private readonly HashSet<ObjectID> m_HasInterestOnObject = new HashSet<ObjectID>();

		public Connection(IComplexProperty parent) : base(parent)
		{
		}

		/// <summary> network client of this connection (not stored) </summary>
		public IServerClient<Connection> _Client { get; set; }

		public HashSet<ObjectID> _HasInterestOnHeader
		{
			get { return m_HasInterestOnHeader; }
		}

		public HashSet<ObjectID> _HasInterestOnObject
		{
			get { return m_HasInterestOnObject; }
		}

		/// <summary> header fields interest every client holding the header, other fields only clients holding the body </summary>
		public bool _HasInterest(ObjectID objectID, Guid fieldID, bool isHeaderField)
		{
			if (isHeaderField)
				return m_HasInterestOnHeader.Contains(objectID);
			return m_HasInterestOnObject.Contains(objectID);
		}

		/// <summary>
		/// Looks the user up in the "User" dictionary of the database root and checks the password
		/// against the BCrypt hash stored in the user's Authentication object (a user without a
		/// stored password accepts any). On success the connection records the user.
		/// </summary>
		public LoginResponse Login(LoginRequest request)
		{
			IRepository repository = _Repository.BaseRepository;
			bool userValid = false;
			bool passwordValid = false;
			ObjectID userID = ObjectID.Null;

			Dictionary root = repository.tryGet<Dictionary>(repository.Root);
			Dictionary users = root != null ? root._Search("User", false) as Dictionary : null;
			User user = users != null ? users._Locate(request.Username, false) as User : null;
			if (user != null)
			{
				userValid = true;
				Authentication auth = repository.tryGet<Authentication>(user.Authentication);
				string hash = auth != null ? auth.Password : null;
				if (String.IsNullOrEmpty(hash))
				{
					passwordValid = true;
				}
				else
				{
					try
					{
						passwordValid = Tools.General.BCryptNET.BCrypt.HashPassword(request.Password ?? "", hash) == hash;
					}
					catch (Exception)
					{
						passwordValid = false;
					}
				}
				if (passwordValid)
				{
					userID = user.ObjectID;
					User = userID;
				}
			}

			IRepository temp = repository.LocalTempRepository;
			return new LoginResponse(ObjectID, userID, repository.MainRepository._RepositoryID,
				temp != null ? temp._RepositoryID : ObjectID.Null, userValid, passwordValid);
		}

		public virtual IValueProperty<ObjectID> _prop_User
		{
			get { if (_m_prop_User == null) _CreateProperty(_fieldID_User, ref _m_prop_User); return _m_prop_User; }
			set { _m_prop_User = value; }
		}

		public ObjectID User
		{
			get { return _prop_User.Value; }
			set { _prop_User.Value = value; }
		}

		public virtual IValueProperty<string> _prop_Source
		{
			get { if (_m_prop_Source == null) _CreateProperty(_fieldID_Source, ref _m_prop_Source); return _m_prop_Source; }
			set { _m_prop_Source = value; }
		}

		public string Source
		{
			get { return _prop_Source.Value; }
			set { _prop_Source.Value = value; }
		}

		public virtual IValueProperty<string> _prop_SourceName
		{
			get { if (_m_prop_SourceName == null) _CreateProperty(_fieldID_SourceName, ref _m_prop_SourceName); return _m_prop_SourceName; }
			set { _m_prop_SourceName = value; }
		}

		public string SourceName
		{
			get { return _prop_SourceName.Value; }
			set { _prop_SourceName.Value = value; }
		}
	}
}
