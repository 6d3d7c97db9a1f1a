/*
 * Defines a laboratory command that sets or switches off power on one supply connector, with its
 * parameters, measured readbacks, validation and execution. Every parameter is a lazily created
 * repository property keyed by a fixed field id and wrapped by a typed accessor. After load,
 * _InitPhase2 wires change handlers. On the server, connector changes are turned into
 * PowerMuxBits. On the client, bulb and working-point choices fill in default settings.
 * ValidateInput checks the settings against the laboratory before Execute runs. For a power-on,
 * Execute first gives the command its own copy of a non-etalon bulb, then sets and switches on the
 * power.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using VELNENEX.Core;
using System.Threading;
using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.Logicals;
using log4net;
using VELNENEX.Core.Expression;
using TORDAVAN.UserClient.Data;
using TORDAVAN.UserClient.Devices;
using TORDAVAN.UserClient.InputValidation;

namespace TORDAVAN.UserClient.Commands
{
	/// <summary>
	/// A command with the power-off action key only switches the connector off; with any other key
	/// it configures and switches power on.
	/// </summary>
	public class SetPower : Command
	{
		/// <summary>
		/// The parent is handed to the base command unchanged; all property objects are created
		/// later, on first access.
		/// </summary>
		public SetPower(IComplexProperty parent) : base(parent)
		{
		}

		#region Constants and Fields

		/// <summary>
		/// Compared against ActionKey after ToUpperInvariant, so "poweroff" or "PowerOff" select
		/// the power-off path as well.
		/// </summary>
		public const string PowerOffActionKey = "POWEROFF";

		public static readonly ObjectID _ClassID = new ObjectID("c1471dd0-adce-4abe-b397-f782168df89a");

		/// <summary>
		/// One logger for the declaring type, used for the bulb-copy messages in Execute.
		/// </summary>
		protected static readonly ILog Log = LogManager.GetLogger(
			MethodBase.GetCurrentMethod()
				.DeclaringType);

		/// <summary>
		/// Field ids passed to _CreateProperty; each one identifies a single property of this
		/// command, so each accessor below must pair with its own id.
		/// </summary>
		public static readonly Guid _fieldID_Bulb = new Guid("37d80df9-e655-4caa-8212-3994283ba99a");
		public static readonly Guid _fieldID_WorkingPoint = new Guid("0e855799-4fd4-43eb-a4a7-f04d7e38ccdd");
		public static readonly Guid _fieldID_Connector = new Guid("e1a7db8c-bbe1-4844-bd05-37f4b206184b");
		public static readonly Guid _fieldID_Current = new Guid("53450962-efad-4fe7-9828-cbff2ca8d5f9");
		public static readonly Guid _fieldID_Voltage = new Guid("3664775a-61b8-42be-af7f-8cd6ba7def39");
		public static readonly Guid _fieldID_Control = new Guid("4ed23993-f4d5-4302-a502-1479aabff145");
		public static readonly Guid _fieldID_Ramping = new Guid("27e36fbf-655c-41c3-ab0a-af299315c1b0");
		public static readonly Guid _fieldID_TestExpression = new Guid("300c90b4-cd2e-4957-a2ef-4c338cb776f6");
		public static readonly Guid _fieldID_PowerMuxBits = new Guid("19236dcd-cf10-4462-ac12-d7cd0a3c6877");
		public static readonly Guid _fieldID_SupplyMode = new Guid("43b02f46-f31c-437b-8d7d-e95ac5dadc5b");
		public static readonly Guid _fieldID_Frequency = new Guid("79849a2d-18ea-4731-b6be-631adf0f3f43");
		public static readonly Guid _fieldID_DutyCycle = new Guid("dc476278-c5c6-4324-a3fe-32fc1de4b12c");
		public static readonly Guid _fieldID_actualCurrent = new Guid("c167e263-a552-49a6-9058-df916c68c781");
		public static readonly Guid _fieldID_actualVoltage = new Guid("f6b0395b-aad0-440c-b546-bc33ef9f92f7");
		public static readonly Guid _fieldID_actualPower = new Guid("6d16ac1a-0f5c-4e08-9ed5-89367994f1e4");
		public static readonly Guid _fieldID_actualPowerFactor = new Guid("ce99964c-8d1f-478f-93a9-c860fc9cb6e5");
		public static readonly Guid _fieldID_actualFrequency = new Guid("4374498b-5cc3-4c8d-9bdc-33ff3ffd47c2");

		/// <summary>
		/// Backing fields stay null until the matching _prop_ getter first creates the property.
		/// </summary>
		private IValueProperty<ObjectID> _m_prop_Bulb;
		private IValueProperty<ObjectID> _m_prop_WorkingPoint;
		private IValueProperty<ObjectID> _m_prop_Connector;
		private IValueProperty<float> _m_prop_Current;
		private IValueProperty<float> _m_prop_Voltage;
		private IValueProperty<ObjectID> _m_prop_Control;
		private IValueProperty<ObjectID> _m_prop_Ramping;
		private IValueProperty<ExpressionValue<string>> _m_prop_TestExpression;
		private IValueProperty<int> _m_prop_PowerMuxBits;
		private IValueProperty<ObjectID> _m_prop_SupplyMode;
		private IValueProperty<float> _m_prop_Frequency;
		private IValueProperty<float> _m_prop_DutyCycle;
		private IValueProperty<float> _m_prop_actualCurrent;
		private IValueProperty<float> _m_prop_actualVoltage;
		private IValueProperty<float> _m_prop_actualPower;
		private IValueProperty<float> _m_prop_actualPowerFactor;
		private IValueProperty<float> _m_prop_actualFrequency;

		#endregion

		#region IPersistence

		public override void _Initialize()
		{
			base._Initialize();
		}
		/// <summary>
		/// Runs after base initialisation, and only when an application is attached. The server
		/// derives mux bits from the connector. The client pulls defaults from the chosen bulb and
		/// working point.
		/// </summary>
		public override void _InitPhase2()
		{
			base._InitPhase2();
			if (_Application == null)
				return;
			if (_Application._IsServerApplication)
			{
				// Runs the handler once now, so a command loaded with PowerMuxBits of 0 gets bits
				// derived from its current connector before later changes are tracked.
				if (PowerMuxBits == 0)
					// only for older commands:
					PropConnectorOnValueChanged(null, null);
				_prop_Connector.ValueChanged += PropConnectorOnValueChanged;
			}
			else
			{
				_prop_Bulb.ValueChanged += PropBulbOnValueChanged;
				_prop_WorkingPoint.ValueChanged += PropWorkingPointOnValueChanged;
			}
		}

		/// <summary>
		/// Maps a PowerConnection whose name is "mux " plus a number to a bit mask. "MUX 3" gives
		/// 0x4. "mux 123" gives 0x7, the bits of muxes 1, 2 and 3 together. A missing connection, a
		/// different object type, another name or a number of zero or below returns before any
		/// write.
		/// </summary>
		private void PropConnectorOnValueChanged(IPropertyBase sender, ValueChangedEventArgs valueChangedEventArgs)
		{
			var connection = _Repository.TryGetObject(Connector);
			if (connection == null)
				return;
			if (!(connection.ObjectValue is PowerConnection)) // old, not converted connection
				return;
			// The prefix test is case-insensitive and the number is read from index 4 onward, so
			// "Mux 12" parses as 12.
			if (!connection.ObjectValue.Name.ToLower().StartsWith("mux "))
				return;
			int nr;
			if (!int.TryParse(connection.ObjectValue.Name.Substring(4), out nr) || (nr <= 0)) 
				return;// no mux -> no change to PowerMuxBits

			int bits;
			switch (nr) /*Aufgrund faulheit mal auf die Schnelle nicht allgemein gelöst: Ggfls. neues Boxl anlegen und die Muxe gemeinsam in Reihe oder parallel verwenden.*/
			{
				case 1: bits = 0x1; break;
				case 2: bits = 0x2; break;
				case 3: bits = 0x4; break;
				case 4: bits = 0x8; break;
				case 5: bits = 0x10; break;
				case 6: bits = 0x20; break;
				case 7: bits = 0x40; break;
				case 123: bits = 0x7; break;
				case 456: bits = 0x38; break;
				case 123456: bits = 0x3f; break;
				// A parsed number outside the listed cases gives 0, which the following check
				// writes whenever PowerMuxBits is not already 0.
				default: bits = 0; break;// no known mux -> no change to PowerMuxBits
			}
			// Writing only on a real difference avoids raising a further value change on the
			// property.
			if (PowerMuxBits == bits)
				return;
			_prop_PowerMuxBits.Value = bits;
		}

		/// <summary>
		/// When a standard bulb is chosen, its ramping, supply mode, frequency and duty cycle are
		/// copied into this command, and then Control is refreshed from the working point. Other
		/// bulb types, or an id not found, leave the command unchanged.
		/// </summary>
		private void PropBulbOnValueChanged(IPropertyBase sender, ValueChangedEventArgs valueChangedEventArgs)
		{
			if (Bulb.IsNull())
				return;
			var bulb = _Repository.TryGet<StandardBulb>(Bulb);
			if (bulb == null)
				return;
			Ramping = bulb.Ramping;
			SupplyMode = bulb.SupplyMode;
			Frequency = bulb.Frequency;
			DutyCycle = bulb.DutyCycle;
			PropWorkingPointOnValueChanged(null, null);
		}

		/// <summary>
		/// Takes the control mode (current or voltage) from the selected working point; a null id
		/// or one that does not resolve leaves Control as it is.
		/// </summary>
		private void PropWorkingPointOnValueChanged(IPropertyBase sender, ValueChangedEventArgs valueChangedEventArgs)
		{
			if (WorkingPoint.IsNull())
				return;
			var wp = _Repository.TryGet<WorkingPoint>(WorkingPoint);
			if (wp == null)
				return;
			Control = wp.Control;
		}

		#endregion Constructor

		#region Public Methods

		/// <summary>
		/// Runs only when the laboratory is an ILaborMeasurement and StartExecuting accepts it.
		/// Otherwise it goes straight to StopExecuting with the state unchanged. The state becomes
		/// csDone only when the power calls report success.
		/// </summary>
		public override ObjectID Execute(ILaboratory labor)
		{
			var immediateLab = labor as ILaborMeasurement;
			if (immediateLab != null && StartExecuting(immediateLab))
			{
				if (ActionKey.ToUpperInvariant().Equals(PowerOffActionKey))
				{
					// power-off action without measurement
					if (immediateLab._SetPowerOFF(Connector))
						m_ExecuteState = CommandState.csDone;

					// The power-off path returns here, so no bulb copy and no power-on happen for
					// it.
					return StopExecuting(labor);
				}

				// add copy of Bulb
				if (Bulb.IsValid())
				{
					var bulb = _Repository.TryGet<Bulb>(Bulb);
					if (bulb != null)
					{
						if (!(bulb is EtalonBulb))
						{
							// A bulb whose parent is already this command is its own copy and is
							// reused. Any other non-etalon bulb is copied under this command, so
							// the original stays untouched.
							if (!bulb.Parent.Equals(ObjectID)) // existing copy
							{
								// Neues Set anlegen:
								ObjectID newSetWpId, newSourceId;
								// Returns the new bulb id, and through the out parameters the ids
								// of the working point and source inside the copied set; an
								// invalid id means no copy was made.
								ObjectID newBulbId = bulb.Copy(ObjectID, WorkingPoint, ObjectID.Null, out newSetWpId, out newSourceId);
								if (newBulbId.IsValid())
								{
									Log.Info("Copy of bulb " + bulb._FullPath('.') + " created");
									Bulb = newBulbId;
									// Synchronising before and after the short pause lets the new
									// bulb and its working point arrive in the repository before
									// WorkingPoint is pointed at them.
									_Repository._Synchronize();

									// sicherstellen, dass evtl. eingestellter Arbeitspunkt vorhanden:
									System.Threading.Thread.Sleep(100); 
									_Repository._Synchronize();
									bool found = false;
									// Up to three attempts: set WorkingPoint, synchronise, read it
									// back. On a mismatch, wait 100 ms and synchronise again. The
									// loop ends early as soon as the value reads back equal.
									for (int i = 0; i < 3; i++)
									{
										if(!found)
										{ 
											WorkingPoint = newSetWpId;
											_Repository._Synchronize();
											found = WorkingPoint.Equals(newSetWpId);
											if (!found)
											{ 
												Thread.Sleep(100);
												_Repository._Synchronize();
											}
										}
										else
											break;
									}
								}
							}
						}

						// Etalon bulbs are used as they are; only a log entry records that no copy
						// was made.
						if (bulb is EtalonBulb)
							Log.Info("Etalonbulb: NO Copy of bulb " + bulb._FullPath('.') + " created");
					}
				}

				// execute command
				if (immediateLab._SetPower(ObjectID) && immediateLab._SetPowerON())
					m_ExecuteState = CommandState.csDone;
			}
			// Both the power-off path and the power-on path end in StopExecuting, which supplies
			// the returned id.
			return StopExecuting(labor);
		}

		/// <summary>
		/// The connector property is the only sub-command reported.
		/// </summary>
		public override IPropertyBase[] _SubCommands
		{
			get { return new IPropertyBase[] {_prop_Connector}; }
		}

		/// <summary>
		/// Filled only by _CompleteOAimport; it is a plain auto-property, not one of the
		/// repository-backed properties.
		/// </summary>
		public int BurninSeconds { get; private set; }
		/// <summary>
		/// Finishes an import. A command without a bulb gets a new bulb named "Manual Input" with
		/// this command's ACL and group. Imported temporary values then fill in the set-point and
		/// burn-in time.
		/// </summary>
		public override void _CompleteOAimport(ImportOAContext context)
		{
			if (Bulb.IsNull())
			{
				var newBulb = _Repository.Create<Bulb>(TORDAVAN.UserClient.Data.Bulb._ClassID);
				if (newBulb != null)
				{
					newBulb.Name = "Manual Input";
					newBulb.ACL = ACL;
					newBulb.Group = Group;
					Bulb = newBulb.ObjectID;
				}
			}		
			// Read before the set-point is stored: when Control is voltage the imported value
			// becomes Voltage, otherwise it becomes Current.
			var controlVoltage = (Control == SwitchCurrentVoltage.sllVoltage);
			if (context.TempValues.Count > 0)
			{
				var key = "VC_VALUE";
				if (context.TempValues.ContainsKey(key))
				{
					object tempValue = context.TempValues[key];
					var tType = tempValue.GetType();
					float temp = 0;
					// Only double and float are converted. A double 12.5 becomes 12.5f, and any
					// other value type leaves temp at 0, which is still stored.
					if (tType == typeof (double))
					{
						var val = (double) tempValue;
						temp = (float) val;
					}
					else if (tType == typeof (float))
					{
						temp = (float) tempValue;
					}
					if (controlVoltage)
						Voltage = temp;
					else
						Current = temp;
				}
				key = "BURNIN";
				if (context.TempValues.ContainsKey(key))
				{
					var bt = context.TempValues[key];
					// Casting to int truncates toward zero, so 90.7 becomes 90 seconds. A value of
					// any type other than double, float or int leaves BurninSeconds unchanged.
					if (bt.GetType() == typeof (double))
					{
						var val = (double) bt;
						BurninSeconds = (int) val;
					}
					else if (bt.GetType() == typeof (float))
					{
						var val = (float) bt;
						BurninSeconds = (int) val;
					}
					else if (bt.GetType() == typeof (int))
					{
						var val = (int) bt;
						BurninSeconds = val;
					}
				}
			}
		}

		/// <summary>
		/// Copies the settings of another SetPower found by id; an unknown id changes nothing. On
		/// the client, setting Bulb first triggers the bulb handler, and the assignments after it
		/// overwrite those defaults with the source values. TestExpression and the actual readbacks
		/// are not copied.
		/// </summary>
		public void SetProperties(ObjectID srcID)
		{
			var obj = _Repository.TryGet<SetPower>(srcID);
			if (obj == null)
				return;
			Bulb = obj.Bulb;
			WorkingPoint = obj.WorkingPoint;
			Connector = obj.Connector;

			PowerMuxBits = obj.PowerMuxBits;
			Ramping = obj.Ramping;
			Control = obj.Control;
			Current = obj.Current;
			Voltage = obj.Voltage;

			SupplyMode = obj.SupplyMode;
			Frequency = obj.Frequency;
			DutyCycle = obj.DutyCycle;
		}
		#endregion

		/// <summary>
		/// Chooses the validation set by the same case-insensitive action key that Execute uses; a
		/// power-off needs only a usable connector.
		/// </summary>
		public override void ValidateInput(ILaboratory laboratory, HashSet<ObjectID> visited)
		{
			var validationContext = laboratory.GetValidationContext(this);
			if (ActionKey.ToUpperInvariant() == PowerOffActionKey)
			{
				// power off command
				ValidatePowerOffInput(validationContext);
			}
			else
			{
				// all other commands need for validation
				ValidatePowerOnInput(validationContext);
			}
		}

		/// <summary>
		/// Each check throws at the first missing or unsupported value. The connector is checked
		/// first, so the supply checks after it get a non-null connector. The bulb's own command
		/// check runs last, and only when Bulb resolves.
		/// </summary>
		private void ValidatePowerOnInput(ILaboratoryValidationContext validator)
		{
			ValidateConnectorInput(validator);
			ValidateSupplyModeInput(validator);
			ValidateWorkingPointInput(validator);
			ValidateVoltageInput(validator);
			ValidateCurrentInput(validator);
			ValidateFrequencyInput(validator);
			ValidateRampingInput(validator);

			var bulb = _Repository.TryGet<Bulb>(Bulb);
			bulb?.ValidateCommandInput(this, Current, Voltage);
		}

		private void ValidatePowerOffInput(ILaboratoryValidationContext validator)
		{
			ValidateConnectorInput(validator);
		}

		private void ValidateConnectorInput(ILaboratoryValidationContext validator)
		{
			if (Connector.IsNull())
			{
				// set power not possible without power supply
				throw new PowerSupplyRequiredException(this);
			}

			// Past the null check, the laboratory must also report the device as available.
			validator.ValidateDeviceIsAvailable(Connector);
		}

		private void ValidateSupplyModeInput(ILaboratoryValidationContext validator)
		{
			if (SupplyMode.IsNull())
			{
				// set power not possible without supply mode
				throw new SupplyModeRequiredException(this);
			}
			validator.ValidatePowerSupplySupportsSupplyMode(Connector, SupplyMode);
		}

		/// <summary>
		/// Only a standard bulb requires a working point; other bulb types, or no bulb, pass this
		/// check.
		/// </summary>
		private void ValidateWorkingPointInput(ILaboratoryValidationContext validator)
		{
			var bulb = _Repository.TryGet<StandardBulb>(Bulb);
			if (bulb == null)
			{
				// no standard bulb selected. no current check required here
				return;
			}
			if (WorkingPoint.IsNull())
			{
				throw new WorkingPointRequiredException(this, bulb.ObjectID);
			}
		}

		private void ValidateVoltageInput(ILaboratoryValidationContext validator)
		{
			// A positive voltage and a positive current are both required, whatever Control
			// selects, and each must be within what the connector's supply supports.
			if (Voltage <= 0)
			{
				throw new VoltageRequiredException(this);
			}
			validator.ValidatePowerSupplySupportsVoltage(Connector, Voltage);
		}

		private void ValidateCurrentInput(ILaboratoryValidationContext validator)
		{
			if (Current <= 0)
			{
				// set power not possible with current forced to 0
				throw new CurrentRequiredException(this);
			}
			validator.ValidatePowerSupplySupportsCurrent(Connector, Current);
		}

		private void ValidateFrequencyInput(ILaboratoryValidationContext validator)
		{
			// Frequency is checked only for alternating current; for any other supply mode it may
			// be 0.
			if (SupplyMode != TORDAVAN.UserClient.Datatypes.SupplyMode.AlternateCurrent)
				return;
			if (Frequency <= 0)
			{
				// AC exception required
				throw new FrequencyRequiredException(this);
			}
		}

		/// <summary>
		/// Any non-null ramping id passes; the value itself is not checked here.
		/// </summary>
		private void ValidateRampingInput(ILaboratoryValidationContext validator)
		{
			// check power ramping column
			if (Ramping.IsNull())
			{
				// set power not possible without ramping method
				throw new RampingRequiredException(this);
			}
		}

		#region Properties

		/// <summary>
		/// Created through _CreateProperty on first read. The setter replaces the property object
		/// itself, not its value. Every _prop_ accessor below follows the same pattern with its own
		/// field id.
		/// </summary>
		public virtual IValueProperty<ObjectID> _prop_Bulb
		{
			get
			{
				if (_m_prop_Bulb == null)
					_CreateProperty<IValueProperty<ObjectID>>(_fieldID_Bulb, ref _m_prop_Bulb);
				return _m_prop_Bulb;
			}
			set { _m_prop_Bulb = value; }
		}

		/// <summary>
		/// The typed accessor reads and writes through _prop_Bulb, so each set raises that
		/// property's ValueChanged and, on the client, runs the bulb handler.
		/// </summary>
		public ObjectID Bulb
		{
			get { return _prop_Bulb.Value; }
			set { _prop_Bulb.Value = value; }
		}

		public virtual IValueProperty<ObjectID> _prop_WorkingPoint
		{
			get
			{
				if (_m_prop_WorkingPoint == null)
					_CreateProperty<IValueProperty<ObjectID>>(_fieldID_WorkingPoint, ref _m_prop_WorkingPoint);
				return _m_prop_WorkingPoint;
			}
			set { _m_prop_WorkingPoint = value; }
		}

		/// <summary>
		/// On the client, writing here runs PropWorkingPointOnValueChanged, which refreshes
		/// Control.
		/// </summary>
		public ObjectID WorkingPoint
		{
			get { return _prop_WorkingPoint.Value; }
			set { _prop_WorkingPoint.Value = value; }
		}

		public virtual IValueProperty<ObjectID> _prop_Connector
		{
			get
			{
				if (_m_prop_Connector == null)
					_CreateProperty<IValueProperty<ObjectID>>(_fieldID_Connector, ref _m_prop_Connector);
				return _m_prop_Connector;
			}
			set { _m_prop_Connector = value; }
		}

		/// <summary>
		/// On the server, writing here runs PropConnectorOnValueChanged, which may update
		/// PowerMuxBits.
		/// </summary>
		public ObjectID Connector
		{
			get { return _prop_Connector.Value; }
			set { _prop_Connector.Value = value; }
		}

		public virtual IValueProperty<float> _prop_Current
		{
			get
			{
				if (_m_prop_Current == null)
					_CreateProperty<IValueProperty<float>>(_fieldID_Current, ref _m_prop_Current);
				return _m_prop_Current;
			}
			set { _m_prop_Current = value; }
		}

		public float Current
		{
			get { return _prop_Current.Value; }
			set { _prop_Current.Value = value; }
		}

		public virtual IValueProperty<float> _prop_Voltage
		{
			get
			{
				if (_m_prop_Voltage == null)
					_CreateProperty<IValueProperty<float>>(_fieldID_Voltage, ref _m_prop_Voltage);
				return _m_prop_Voltage;
			}
			set { _m_prop_Voltage = value; }
		}

		public float Voltage
		{
			get { return _prop_Voltage.Value; }
			set { _prop_Voltage.Value = value; }
		}

		public virtual IValueProperty<ObjectID> _prop_Control
		{
			get
			{
				if (_m_prop_Control == null)
					_CreateProperty<IValueProperty<ObjectID>>(_fieldID_Control, ref _m_prop_Control);
				return _m_prop_Control;
			}
			set { _m_prop_Control = value; }
		}

		public ObjectID Control
		{
			get { return _prop_Control.Value; }
			set { _prop_Control.Value = value; }
		}

		public virtual IValueProperty<ObjectID> _prop_Ramping
		{
			get
			{
				if (_m_prop_Ramping == null)
					_CreateProperty<IValueProperty<ObjectID>>(_fieldID_Ramping, ref _m_prop_Ramping);
				return _m_prop_Ramping;
			}
			set { _m_prop_Ramping = value; }
		}

		public ObjectID Ramping
		{
			get { return _prop_Ramping.Value; }
			set { _prop_Ramping.Value = value; }
		}

		/// <summary>
		/// Stored with the command; no method in this class reads or evaluates it.
		/// </summary>
		public virtual IValueProperty<ExpressionValue<string>> _prop_TestExpression
		{
			get
			{
				if (_m_prop_TestExpression == null)
					_CreateProperty<IValueProperty<ExpressionValue<string>>>(_fieldID_TestExpression, ref _m_prop_TestExpression);
				return _m_prop_TestExpression;
			}
			set { _m_prop_TestExpression = value; }
		}

		public ExpressionValue<string> TestExpression
		{
			get { return _prop_TestExpression.Value; }
			set { _prop_TestExpression.Value = value; }
		}

		public virtual IValueProperty<int> _prop_PowerMuxBits
		{
			get
			{
				if (_m_prop_PowerMuxBits == null)
					_CreateProperty<IValueProperty<int>>(_fieldID_PowerMuxBits, ref _m_prop_PowerMuxBits);
				return _m_prop_PowerMuxBits;
			}
			set { _m_prop_PowerMuxBits = value; }
		}

		/// <summary>
		/// Each bit stands for one mux, bit 0 for mux 1 up to 0x40 for mux 7. A value of 0 makes
		/// _InitPhase2 derive the bits from the connector.
		/// </summary>
		public int PowerMuxBits
		{
			get { return _prop_PowerMuxBits.Value; }
			set { _prop_PowerMuxBits.Value = value; }
		}

		public virtual IValueProperty<ObjectID> _prop_SupplyMode
		{
			get
			{
				if (_m_prop_SupplyMode == null)
					_CreateProperty<IValueProperty<ObjectID>>(_fieldID_SupplyMode, ref _m_prop_SupplyMode);
				return _m_prop_SupplyMode;
			}
			set { _m_prop_SupplyMode = value; }
		}

		/// <summary>
		/// Validation compares this against SupplyMode.AlternateCurrent to decide whether a
		/// frequency is required.
		/// </summary>
		public ObjectID SupplyMode
		{
			get { return _prop_SupplyMode.Value; }
			set { _prop_SupplyMode.Value = value; }
		}

		public virtual IValueProperty<float> _prop_Frequency
		{
			get
			{
				if (_m_prop_Frequency == null)
					_CreateProperty<IValueProperty<float>>(_fieldID_Frequency, ref _m_prop_Frequency);
				return _m_prop_Frequency;
			}
			set { _m_prop_Frequency = value; }
		}

		public float Frequency
		{
			get { return _prop_Frequency.Value; }
			set { _prop_Frequency.Value = value; }
		}

		public virtual IValueProperty<float> _prop_DutyCycle
		{
			get
			{
				if (_m_prop_DutyCycle == null)
					_CreateProperty<IValueProperty<float>>(_fieldID_DutyCycle, ref _m_prop_DutyCycle);
				return _m_prop_DutyCycle;
			}
			set { _m_prop_DutyCycle = value; }
		}

		public float DutyCycle
		{
			get { return _prop_DutyCycle.Value; }
			set { _prop_DutyCycle.Value = value; }
		}

		/// <summary>
		/// The actual readbacks are only declared and exposed here; no method in this class writes
		/// them.
		/// </summary>
		public virtual IValueProperty<float> _prop_actualCurrent
		{
			get
			{
				if (_m_prop_actualCurrent == null)
					_CreateProperty<IValueProperty<float>>(_fieldID_actualCurrent, ref _m_prop_actualCurrent);
				return _m_prop_actualCurrent;
			}
			set { _m_prop_actualCurrent = value; }
		}

		public float actualCurrent
		{
			get { return _prop_actualCurrent.Value; }
			set { _prop_actualCurrent.Value = value; }
		}

		public virtual IValueProperty<float> _prop_actualVoltage
		{
			get
			{
				if (_m_prop_actualVoltage == null)
					_CreateProperty<IValueProperty<float>>(_fieldID_actualVoltage, ref _m_prop_actualVoltage);
				return _m_prop_actualVoltage;
			}
			set { _m_prop_actualVoltage = value; }
		}

		public float actualVoltage
		{
			get { return _prop_actualVoltage.Value; }
			set { _prop_actualVoltage.Value = value; }
		}

		public virtual IValueProperty<float> _prop_actualPower
		{
			get
			{
				if (_m_prop_actualPower == null)
					_CreateProperty<IValueProperty<float>>(_fieldID_actualPower, ref _m_prop_actualPower);
				return _m_prop_actualPower;
			}
			set { _m_prop_actualPower = value; }
		}

		public float actualPower
		{
			get { return _prop_actualPower.Value; }
			set { _prop_actualPower.Value = value; }
		}

		public virtual IValueProperty<float> _prop_actualPowerFactor
		{
			get
			{
				if (_m_prop_actualPowerFactor == null)
					_CreateProperty<IValueProperty<float>>(_fieldID_actualPowerFactor, ref _m_prop_actualPowerFactor);
				return _m_prop_actualPowerFactor;
			}
			set { _m_prop_actualPowerFactor = value; }
		}

		public float actualPowerFactor
		{
			get { return _prop_actualPowerFactor.Value; }
			set { _prop_actualPowerFactor.Value = value; }
		}

		public virtual IValueProperty<float> _prop_actualFrequency
		{
			get
			{
				if (_m_prop_actualFrequency == null)
					_CreateProperty<IValueProperty<float>>(_fieldID_actualFrequency, ref _m_prop_actualFrequency);
				return _m_prop_actualFrequency;
			}
			set { _m_prop_actualFrequency = value; }
		}

		public float actualFrequency
		{
			get { return _prop_actualFrequency.Value; }
			set { _prop_actualFrequency.Value = value; }
		}

		#endregion
	}
}
