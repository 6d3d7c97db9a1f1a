/*
 * Holds a grid-shaped measurement result in the combination layer, built either from a
 * Commands.Area or from another Area. Its raw data lives in two blobs, one ungraded and one
 * graded, and every scaling step applies the same factor to both. Combining with another IGrid
 * takes one of two routes. If both operands carry raw data, the blobs are unpacked to GridData,
 * the operation is applied, the results are packed into a new Area or Zone, and bounds, steps,
 * unit, distance and min/max are read back from the combined grid. Otherwise
 * GridHelper.CombineWithoutRawData handles it. Each persisted property is created on first access
 * from its field GUID.
 */
namespace TORDAVAN.UserClient.MeasurementCombination.CombinedData
{
	public class Area : MeasureCommand, Common.IGrid, Common.INameProvider, ICommandTypeFilterTarget
	{
		#region Constructors
		
		/// <summary>
		/// Parsed into _ClassID, which Multiply(factor, context) passes as the type of the command
		/// it creates.
		/// </summary>
		public const string _ClassIDString = "6a6b08d4-6bff-4b8c-a5b3-14248ff30b54";

		public Area(VELNENEX.Core.IComplexProperty parent) : base(parent)
		{
		}
		#endregion
		

		#region Non-public methods
		
		/// <summary>
		/// Separate H/V coordinates are merged into the From/To positions without raising change
		/// events. Both blobs are scaled while they are copied.
		/// </summary>
		public void CopyFrom(Commands.Area source)
		{
			base.CopyFrom(source);
			
			From.Set(source.FromH, source.FromV, raiseEvent: false);
			To.Set(source.ToH, source.ToV, raiseEvent: false);
			StepH = source.StepH;
			StepV = source.StepV;

			// Example: Factor 2 and InterimFactor 0.5 give rawFactor 1, so ResultData is
			// unchanged; with GradeFactor 3 the graded blob is scaled by 3.
			float rawFactor = source.Factor * source.InterimFactor;
			ResultData = BlobHelper.Multiply(source.Data, rawFactor);
			GradedResultData = BlobHelper.Multiply(source.Data, rawFactor * source.GradeFactor);
		}

		/// <summary>
		/// With copyRawData false the two blobs keep whatever this instance already held. Clone
		/// gives the target its own blob instances.
		/// </summary>
		public void CopyFrom(Area source, bool copyRawData = true)
		{
			base.CopyFrom(source);

			From.Set(source.From);
			To.Set(source.To);
			StepH = source.StepH;
			StepV = source.StepV;

			if (copyRawData)
			{
				ResultData = source.ResultData.Clone();
				GradedResultData = source.GradedResultData.Clone();
			}
		}

		/// <summary>
		/// Raw data counts only when both blobs are non-empty; if either is empty, Combine uses the
		/// path without raw data.
		/// </summary>
		public override bool HasRawData => !ResultData.IsEmpty && !GradedResultData.IsEmpty;

		/// <summary>
		/// All three overloads scale the ungraded and graded blobs by the same factor so they stay
		/// in step. The other two also pass a new unit or distance to BlobHelper.
		/// </summary>
		protected override void MultiplyData(float factor)
		{
			ResultData = BlobHelper.Multiply(ResultData, factor);
			GradedResultData = BlobHelper.Multiply(GradedResultData, factor);
		}

		protected override void MultiplyData(float factor, General.Result.ResultUnit newUnit)
		{
			ResultData = BlobHelper.Multiply(ResultData, factor, newUnit);
			GradedResultData = BlobHelper.Multiply(GradedResultData, factor, newUnit);
		}

		protected override void MultiplyData(float factor, Tools.Lighting.Quantities.Length newDistance)
		{
			ResultData = BlobHelper.Multiply(ResultData, factor, newDistance);
			GradedResultData = BlobHelper.Multiply(GradedResultData, factor, newDistance);
		}

		/// <summary>
		/// Passing the own class ID makes the created copy an Area.
		/// </summary>
		internal override MeasureCommand Multiply(float factor, CombinationContext context)
		{
			return Multiply(factor, _ClassID, context);
		}

		/// <summary>
		/// The IGrid check runs before the base incombinability check. The raw-data route needs
		/// both sides to have raw data, and a Maximum never does.
		/// </summary>
		internal sealed override MeasureCommand Combine(BinaryOperation operation, MeasureCommand other, CombinationContext context)
		{
			ThrowIfCombinationSourceIsNoGrid(other);
			ThrowIfIncombinable(other);

			if (HasRawData && other.HasRawData)
			{
				return CombineUsingRawData(operation, other, context);
			}
			
			return Common.GridHelper.CombineWithoutRawData(operation, this, other, context);
		}

		/// <summary>
		/// All four blobs are unpacked before the try block, so unpack failures propagate
		/// unchanged. Only an IncompatibleRawDataException from ApplyOperation whose inner cause is
		/// an EmptyRangeException is rewrapped as IncompatibleCommandsException.
		/// </summary>
		private void CombineRawData(out Data.Blocks.GridData combinedResultData, out Data.Blocks.GridData combinedGradedResultData, BinaryOperation operation, Area other, CombinationContext context)
		{
			var resultData = Unpack(ResultData);
			var gradedResultData = Unpack(GradedResultData);
			
			var otherResultData = Unpack(other.ResultData);
			var otherGradedResultData = Unpack(other.GradedResultData);

			try
			{
				combinedResultData = resultData.ApplyOperation(otherResultData, context.Input.BoundsCombinationRule, operation);
				combinedGradedResultData = gradedResultData.ApplyOperation(otherGradedResultData, context.Input.BoundsCombinationRule, operation);
			}
			catch (Exceptions.IncompatibleRawDataException e)
			{
				if (e.InnerException is Tools.Math.Ranges.EmptyRangeException)
				{
					throw new Exceptions.IncompatibleCommandsException(this, other, "Combining these two commands would result in an empty range", e.InnerException);
				}	
				// Any other incompatibility is rethrown with its original stack trace.
				throw;
			}
		}
		
		/// <summary>
		/// The other operand must itself be an Area, because its blobs are read; any other IGrid
		/// that reports raw data is rejected here.
		/// </summary>
		private MeasureCommand CombineUsingRawData(BinaryOperation operation, MeasureCommand other, CombinationContext context)
		{
			if (other is not Area otherArea)
			{
				throw new Exceptions.IncompatibleCommandsException(this, other, "Area expected");
			}
			
			CombineRawData(out var resultData, out var gradedResultData, operation, otherArea, context);

			Area combinedCommand;
			// The result is a Zone if either operand is one, and an Area otherwise.
			if (this is Zone || other is Zone)
			{
				combinedCommand = context.Input.TargetRepository.Create<Zone>();
			}
			else
			{
				combinedCommand = context.Input.TargetRepository.Create<Area>();
			}

			// Order matters. CopyFrom(this) copies metadata and this command's blobs first; the
			// combined blobs then replace them, and finally the bounds, steps, unit, distance and
			// min/max are overwritten from the combined grid.
			combinedCommand.CopyFrom(this);
			combinedCommand.ResultData = resultData.Pack();
			combinedCommand.GradedResultData = gradedResultData.Pack();
			combinedCommand.CopyPropertiesFromRawData(resultData, gradedResultData);
			
			return combinedCommand;
		}

		/// <summary>
		/// The unpack scope uses this command's ResultUnit and Distance, also when unpacking the
		/// other command's blobs.
		/// </summary>
		private Data.Blocks.GridData Unpack(VELNENEX.Core.Types.Blob.BlobData blob)
		{	
			Data.Blocks.BlockData blockData;
			try
			{
				// UnpackException is wrapped so callers receive InvalidRawDataException naming
				// this command.
				var scope = new General.Scope(Datatypes.UnitType.getUnit(ResultUnit), Distance, General.Scope.GeometryType.Area);
				blockData = Data.Blocks.BlockData.Unpack(blob, scope);
			}
			catch (Data.Blocks.UnpackException e)
			{
				throw new Exceptions.InvalidRawDataException(this, e);
			}

			// A null result and a non-grid block are reported with different exception types.
			if (blockData == null)
			{
				throw new Exceptions.InvalidRawDataException(this, "Unexpected Unpack result: null");
			}

			if (blockData is not Data.Blocks.GridData gridData)
			{
				throw new Exceptions.UnsupportedRawDataException(this, "GridData expected, but type was: " + blockData.GetType());
			}

			return gridData;
		}
		
		/// <summary>
		/// resultTypeId picks the type created by the repository. The copy includes the raw blobs,
		/// then both the stored results and the blobs are scaled by factor.
		/// </summary>
		internal MeasureCommand Multiply(float factor, VELNENEX.Core.ObjectID resultTypeId, CombinationContext context)
		{
			var resultCommand = context.Input.TargetRepository.Create<Area>(resultTypeId);
			resultCommand.CopyFrom(this);
			
			resultCommand.MultiplyResults(factor);
			resultCommand.MultiplyData(factor);
			
			return resultCommand;
		}

		internal sealed override bool Matches(MeasureCommand other, Matching.MatchingRule rule)
		{
			return Matching.GridHelper.Match(this, other, rule);
		}

		bool ICommandTypeFilterTarget.IsIncludedInTypeFilter(CommandTypeFilter filter)
		{
			return filter.IncludeArea;
		}

		void ICommandTypeFilterTarget.IncludeTypeInFilter(CommandTypeFilter filter, bool isIncluded)
		{
			filter.IncludeArea = isIncluded;
		}

		/// <summary>
		/// Bounds and steps come only from the ungraded grid, mapping X to H and Y to V. Setting
		/// HadSufficientRawData marks the values as derived from raw data.
		/// </summary>
		internal void CopyPropertiesFromRawData(Data.Blocks.GridData resultData, Data.Blocks.GridData gradedResultData)
		{
			From.H = resultData.XMin;
			From.V = resultData.YMin;
			To.H = resultData.XMax;
			To.V = resultData.YMax;
			StepH = resultData.XStep;
			StepV = resultData.YStep;
			
			ResultUnit = Datatypes.UnitType.getUnit(resultData.Unit);
			Distance = resultData.Distance;
			
			HadSufficientRawData = true;

			CopyResultsFromRawData(resultData, gradedResultData);
		}

		internal void CopyResultsFromRawData(Data.Blocks.GridData resultData, Data.Blocks.GridData gradedResultData)
		{
			CopyStandardResultsFromRawData(resultData);
			CopyGradedResultsFromRawData(gradedResultData);
		}

		/// <summary>
		/// UpdateMinMax runs before GetMin/GetMax. The positions stored are the grid indices
		/// returned through the out parameters, not coordinates.
		/// </summary>
		private void CopyStandardResultsFromRawData(Data.Blocks.GridData gridData)
		{
			gridData.UpdateMinMax();

			MinResult = gridData.GetMin(out var minXIndex, out var minYIndex);
			PositionOfMinResult.Set(minXIndex, minYIndex, raiseEvent: false);

			MaxResult = gridData.GetMax(out var maxXIndex, out var maxYIndex);
			PositionOfMaxResult.Set(maxXIndex, maxYIndex, raiseEvent: false);
		}

		/// <summary>
		/// The graded grid is processed on its own, so its min/max positions can differ from the
		/// ungraded ones.
		/// </summary>
		private void CopyGradedResultsFromRawData(Data.Blocks.GridData gridData)
		{
			gridData.UpdateMinMax();
				
			MinGradedResult = gridData.GetMin(out var gradedMinXIndex, out var gradedMinYIndex);
			PositionOfMinGradedResult.Set(gradedMinXIndex, gradedMinYIndex, raiseEvent: false);

			MaxGradedResult = gridData.GetMax(out var gradedMaxXIndex, out var gradedMaxYIndex);
			PositionOfMaxGradedResult.Set(gradedMaxXIndex, gradedMaxYIndex, raiseEvent: false);
		}

		private void ThrowIfCombinationSourceIsNoGrid(MeasureCommand other)
		{
			if (other is not Common.IGrid)
			{
				throw new Exceptions.IncompatibleCommandsException(this, other, "An Area can only be combined with an IGrid");
			}
		}
		
		#endregion

		#region Properties, Events

		/// <summary>
		/// Built once from _ClassIDString.
		/// </summary>
		public static readonly VELNENEX.Core.ObjectID _ClassID = new VELNENEX.Core.ObjectID(_ClassIDString);
		
		/// <summary>
		/// These GUIDs key each persisted property in _CreateProperty.
		/// </summary>
		public static readonly System.Guid _fieldID_From = new System.Guid("1A1CA1DA-F6AF-4B82-83A8-6AE61232ECFE");
		public static readonly System.Guid _fieldID_To = new System.Guid("B634CC79-5029-401E-8010-A0445F3F161A");
		public static readonly System.Guid _fieldID_StepH = new System.Guid("39AA5D30-D37C-4109-9BB2-518005845BA5");
		public static readonly System.Guid _fieldID_StepV = new System.Guid("07AC2D2B-90C3-4871-BB09-46A3AFECC2DF");
		public static readonly System.Guid _fieldID_ResultData = new System.Guid("8233A29A-4D6D-44AC-A3F2-849A4FB78DF9");
		public static readonly System.Guid _fieldID_GradedResultData = new System.Guid("0516E8D9-F90C-4000-A78A-62FE3E755C98");
		
		private VELNENEX.Core.IValueProperty<Datatypes.Position> _m_prop_From;
		private VELNENEX.Core.IValueProperty<Datatypes.Position> _m_prop_To;
		private VELNENEX.Core.IValueProperty<float> _m_prop_StepH;
		private VELNENEX.Core.IValueProperty<float> _m_prop_StepV;
		private VELNENEX.Core.IValueProperty<VELNENEX.Core.Types.Blob.BlobData> _m_prop_ResultData;
		private VELNENEX.Core.IValueProperty<VELNENEX.Core.Types.Blob.BlobData> _m_prop_GradedResultData;
		

		/// <summary>
		/// Created lazily on first get. The setter replaces the backing property object, not its
		/// value.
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
				// Reads go through _prop_From, so the first access creates the property.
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

		public virtual VELNENEX.Core.IValueProperty<float> _prop_StepH
		{
			get
			{
				if (_m_prop_StepH == null)
					_CreateProperty(_fieldID_StepH, ref _m_prop_StepH);
				return _m_prop_StepH;
			}
			set
			{
				_m_prop_StepH = value;
			}
		}

		/// <summary>
		/// Value of Property StepH
		/// </summary>
		public float StepH
		{
			get
			{
				return _prop_StepH.Value;
			}
			set
			{
				_prop_StepH.Value = value;
			}
		}

		public virtual VELNENEX.Core.IValueProperty<float> _prop_StepV
		{
			get
			{
				if (_m_prop_StepV == null)
					_CreateProperty(_fieldID_StepV, ref _m_prop_StepV);
				return _m_prop_StepV;
			}
			set
			{
				_m_prop_StepV = value;
			}
		}

		/// <summary>
		/// Value of Property StepV
		/// </summary>
		public float StepV
		{
			get
			{
				return _prop_StepV.Value;
			}
			set
			{
				_prop_StepV.Value = value;
			}
		}

		/// <summary>
		/// Packed ungraded grid. HasRawData and the raw-data combination path require this blob and
		/// GradedResultData to be non-empty.
		/// </summary>
		public virtual VELNENEX.Core.IValueProperty<VELNENEX.Core.Types.Blob.BlobData> _prop_ResultData
		{
			get
			{
				if (_m_prop_ResultData == null)
					_CreateProperty(_fieldID_ResultData, ref _m_prop_ResultData);
				return _m_prop_ResultData;
			}
			set
			{
				_m_prop_ResultData = value;
			}
		}

		/// <summary>
		/// Value of Property ResultData
		/// </summary>
		public VELNENEX.Core.Types.Blob.BlobData ResultData
		{
			get
			{
				return _prop_ResultData.Value;
			}
			set
			{
				_prop_ResultData.Value = value;
			}
		}

		/// <summary>
		/// Packed graded grid, scaled by GradeFactor on top of the ungraded factor in
		/// CopyFrom(Commands.Area).
		/// </summary>
		public virtual VELNENEX.Core.IValueProperty<VELNENEX.Core.Types.Blob.BlobData> _prop_GradedResultData
		{
			get
			{
				if (_m_prop_GradedResultData == null)
					_CreateProperty(_fieldID_GradedResultData, ref _m_prop_GradedResultData);
				return _m_prop_GradedResultData;
			}
			set
			{
				_m_prop_GradedResultData = value;
			}
		}

		/// <summary>
		/// Value of Property GradedResultData
		/// </summary>
		public VELNENEX.Core.Types.Blob.BlobData GradedResultData
		{
			get
			{
				return _prop_GradedResultData.Value;
			}
			set
			{
				_prop_GradedResultData.Value = value;
			}
		}

		/// <summary>
		/// Explicit INameProvider implementation that returns the inherited Name.
		/// </summary>
		string Common.INameProvider.Name => Name;

		#endregion
	}
}
