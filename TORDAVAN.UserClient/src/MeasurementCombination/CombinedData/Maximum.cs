/*
 * Holds a maximum-search result over a From/To area together with its SearchType, and carries no
 * raw data. Because HasRawData is false, every combination goes through
 * GridHelper.CombineWithoutRawData, also when an Area is the other operand. Multiplication scales
 * only the stored results. Copying from a Commands.Maximum zeroes the minimum values and clears
 * their positions after the base copy.
 */
using TORDAVAN.UserClient.MeasurementCombination.Exceptions;

namespace TORDAVAN.UserClient.MeasurementCombination.CombinedData
{
	public class Maximum : MeasureCommand, Common.IGrid, Common.INameProvider, ICommandTypeFilterTarget
	{
		#region Constructors
		
		/// <summary>
		/// Multiply passes the parsed _ClassID so the created copy is a Maximum.
		/// </summary>
		public const string _ClassIDString = "ea0e5149-5970-4741-bb80-ee063b4854df";

		public Maximum(VELNENEX.Core.IComplexProperty parent) : base(parent)
		{
		}
		#endregion
		

		#region Non-public methods
		
		/// <summary>
		/// Separate H/V values are merged into positions without events. The min results are reset
		/// to 0 and their positions cleared, so only values other than the minima stay from the
		/// base copy.
		/// </summary>
		public void CopyFrom(Commands.Maximum source)
		{
			base.CopyFrom(source);
			
			From.Set(source.FromH, source.FromV, raiseEvent: false);
			To.Set(source.ToH, source.ToV, raiseEvent: false);
			SearchType = source.SearchType;
			MinResult = 0.0f;
			MinGradedResult = 0.0f;
			PositionOfMinResult.Clear();
			PositionOfMinGradedResult.Clear();
		}

		/// <summary>
		/// Unlike the Commands.Maximum overload, this one keeps the min values copied by the base.
		/// </summary>
		public void CopyFrom(Maximum source)
		{
			base.CopyFrom(source);

			From.Set(source.From);
			To.Set(source.To);
			SearchType = source.SearchType;
		}

		
		/// <summary>
		/// Always false, so an Area combined with a Maximum never takes its raw-data path.
		/// </summary>
		public override bool HasRawData => false;

		/// <summary>
		/// Not supported because Maximum results don't shouldn't change because of multiplication (must have already been multiplied)
		/// </summary>
		protected override void MultiplyData(float factor) { }
		
		/// <summary>
		/// Not supported because Maximum results don't shouldn't change because of multiplication (must have already been multiplied)
		/// </summary>
		protected override void MultiplyData(float factor, General.Result.ResultUnit newUnit) { }
		
		/// <summary>
		/// Not supported because Maximum results don't shouldn't change because of multiplication (must have already been multiplied)
		/// </summary>
		protected override void MultiplyData(float factor, Tools.Lighting.Quantities.Length newDistance) { }

		/// <summary>
		/// Only MultiplyResults scales anything here, since every MultiplyData overload in this
		/// class does nothing.
		/// </summary>
		internal override MeasureCommand Multiply(float factor, CombinationContext context)
		{
			var resultCommand = context.Input.TargetRepository.Create<Maximum>(_ClassID);
			resultCommand.CopyFrom(this);
			
			resultCommand.MultiplyResults(factor);
			return resultCommand;
		}

		/// <summary>
		/// Unlike Area.Combine, no IGrid or incombinability check runs here before delegating.
		/// </summary>
		internal override MeasureCommand Combine(BinaryOperation operation, MeasureCommand other, CombinationContext context)
		{
			return Common.GridHelper.CombineWithoutRawData(operation, this, other, context);
		}

		/// <summary>
		/// Matching is delegated to the shared grid rule, as in Area.
		/// </summary>
		internal sealed override bool Matches(MeasureCommand other, Matching.MatchingRule rule)
		{
			return Matching.GridHelper.Match(this, other, rule);
		}

		bool ICommandTypeFilterTarget.IsIncludedInTypeFilter(CommandTypeFilter filter)
		{
			return filter.IncludeMaximum;
		}

		void ICommandTypeFilterTarget.IncludeTypeInFilter(CommandTypeFilter filter, bool isIncluded)
		{
			filter.IncludeMaximum = isIncluded;
		}
		
		#endregion

		#region Properties, Events

		public static readonly VELNENEX.Core.ObjectID _ClassID = new VELNENEX.Core.ObjectID(_ClassIDString);

		/// <summary>
		/// GUIDs keying each persisted property in _CreateProperty.
		/// </summary>
		public static readonly System.Guid _fieldID_From = new System.Guid("F9686E50-3799-43F1-BD09-EE75B49F8AF9");
		public static readonly System.Guid _fieldID_To = new System.Guid("d5cd3dfb-ae50-420c-a812-55c4e14ff801");
		public static readonly System.Guid _fieldID_SearchType = new System.Guid("72F98405-FE31-4E6F-8090-F2E0F4FBDA57");
		
		private VELNENEX.Core.IValueProperty<Datatypes.Position> _m_prop_From;
		private VELNENEX.Core.IValueProperty<Datatypes.Position> _m_prop_To;
		private VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID> _m_prop_SearchType;
		

		/// <summary>
		/// Created lazily on first get. The setter swaps the backing property object.
		/// </summary>
		public virtual VELNENEX.Core.IValueProperty<Datatypes.Position> _prop_From
		{
			get
			{
				if (_m_prop_From == null)
					_CreateProperty(_fieldID_From, ref _m_prop_From);
				return _m_prop_From;
			}
			set
			{
				_m_prop_From = value;
			}
		}

		/// <summary>
		/// Value of Property From
		/// </summary>
		public Datatypes.Position From
		{
			get
			{
				return _prop_From.Value;
			}
			set
			{
				_prop_From.Value = value;
			}
		}

		public virtual VELNENEX.Core.IValueProperty<Datatypes.Position> _prop_To
		{
			get
			{
				if (_m_prop_To == null)
					_CreateProperty(_fieldID_To, ref _m_prop_To);
				return _m_prop_To;
			}
			set
			{
				_m_prop_To = value;
			}
		}

		/// <summary>
		/// Value of Property To
		/// </summary>
		public Datatypes.Position To
		{
			get
			{
				return _prop_To.Value;
			}
			set
			{
				_prop_To.Value = value;
			}
		}

		/// <summary>
		/// SearchType is stored as an ObjectID and copied unchanged by both CopyFrom overloads.
		/// </summary>
		public virtual VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID> _prop_SearchType
		{
			get
			{
				if (_m_prop_SearchType == null)
					_CreateProperty(_fieldID_SearchType, ref _m_prop_SearchType);
				return _m_prop_SearchType;
			}
			set
			{
				_m_prop_SearchType = value;
			}
		}

		/// <summary>
		/// Value of Property SearchType
		/// </summary>
		public VELNENEX.Core.ObjectID SearchType
		{
			get
			{
				return _prop_SearchType.Value;
			}
			set
			{
				_prop_SearchType.Value = value;
			}
		}

		/// <summary>
		/// Explicit INameProvider implementation returning the inherited Name.
		/// </summary>
		string Common.INameProvider.Name => Name;

		#endregion
	}
}
