using System;
using System.Reflection;
using log4net;
using Tools.General;

namespace TORDAVAN.General
{
	/// <summary>
	/// The purpose of the class Scope is to cover conversions between flow, candela and illumination(lux).
	/// This is used for measurements with instruments that do not have a predefined scope (the TCL 2000 for instance fixes that on 25m Candela)
	/// So you can select the Scope with an instruction.
	/// Targetunit define the Scope: we want to convert to this unit at this distance the results
	/// Start values TargetDistance =0 and _targetUnit = TargetUnit.Unknown
	/// TargetDistance is in meter !
	/// </summary>
	public class Scope : IEquatable<Scope>
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		private static Double Pid180 = Math.PI / 180.0; //value for cos calculation (degrees to radians)

		/// <summary>
		/// Squared form of a 1 mm threshold. Distances at or below it are treated as undefined, and
		/// the point is returned untouched.
		/// </summary>
		private const double MinSquareDistance = 0.001 * 0.001;      // 0,001 m

		private float  _targetDistance;
		private Result.ResultUnit _targetUnit = Result.ResultUnit.Unknown;
		private GeometryType _targetGeometry;

		/// <summary>
		///  Square of the target distance
		/// </summary>
		private Double _targetSquareDistance;
		private bool _targetFixPosition = false;
		private float _targetX = 0f;
		private float _targetY = 0f;


		public float TargetDistance
		{
			get => _targetDistance;
		}


		public Result.ResultUnit TargetUnit
		{
			get => _targetUnit;
		}


		public GeometryType TargetGeometry
		{
			get => _targetGeometry;
		}


		public enum GeometryType
		{
			Sphere,
			Screen,
			// Geometries that later callers name; only Screen changes the conversion.
			None, Cart, Circle, Classic, Distant, Area, point,
			Undefined = None, area = Area
		}


		/// <summary>
		/// Uncomplete Scope definition
		/// </summary>
		public Scope()
		{
			// Unknown unit and zero distance make _IsValid false, so Translate passes points
			// through until a scope is set.
			this._targetUnit = Result.ResultUnit.Unknown;
			this._targetDistance = 0f;
			this._targetSquareDistance = 0.0;
			this._targetGeometry = GeometryType.Sphere;
			this._targetFixPosition = false;
			this._targetX = 0f;
			this._targetY = 0f;
		}


		/// <summary>
		/// Fully specified constructor
		/// </summary>
		/// <param name="targetunit">Unit of the scope definition</param>
		/// <param name="targetdistance">Distance of the scope definition in m</param>
		/// <param name="targetgeometry">Sphere or Screen</param>
		public Scope( Result.ResultUnit targetunit, float targetdistance, GeometryType targetgeometry = GeometryType.Sphere )
		{
			this._targetUnit = targetunit;
			this._targetDistance = targetdistance;
			// The square is computed in float and widened to double. Example: 25 m gives 625.
			this._targetSquareDistance = _targetDistance * _targetDistance;
			this._targetGeometry = targetgeometry;
			this._targetFixPosition = false;
			this._targetX = 0f;
			this._targetY = 0f;
		}


		/// <summary>
		/// Constructor for calculating at a fixed position (Reailm)
		/// </summary>
		/// <param name="targetunit"></param>
		/// <param name="targetdistance"></param>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <param name="targetgeometry">Sphere or Screen</param>
		public Scope( Result.ResultUnit targetunit, float targetdistance, float x, float y, GeometryType targetgeometry )
			: this( targetunit, targetdistance, targetgeometry )
		{
			// Must come after the chained constructor, which clears the fixed position.
			this._targetFixPosition = true;
			this._targetX = x;
			this._targetY = y;
		}


		/// <summary>
		/// Changes the Target
		/// </summary>
		/// <param name="unit"></param>
		/// <param name="distance"></param>
		/// <param name="geometry"></param>
		public void _SetScope( Result.ResultUnit unit, float distance, GeometryType geometry = GeometryType.Sphere)
		{
			// This overload always clears the fixed position. Use the x/y overload to keep one.
			this._targetUnit = unit;
			this._targetDistance = distance;
			this._targetSquareDistance = _targetDistance * _targetDistance;
			this._targetGeometry = geometry;
			this._targetFixPosition = false;
			this._targetX = 0f;
			this._targetY = 0f;
		}


		public void _SetScope( Result.ResultUnit unit, float distance, float x, float y, GeometryType geometry)
		{
			// Called first because it resets the fixed position and X/Y. Setting them before the
			// call would be overwritten.
			_SetScope( unit, distance, geometry );
			this._targetFixPosition = true;
			this._targetX = x;
			this._targetY = y;
		}


		/// <summary>
		/// Checks if the Scope is valid i.e. unit is not unknown and the distance is greater than
		/// the lowest squared distance.
		/// </summary>
		/// <returns></returns>
		public bool _IsValid()
		{
			// Compares squared values: the target distance must exceed 0.001 m, so squared above
			// 1e-6.
			return (this._targetUnit != Result.ResultUnit.Unknown) && MinSquareDistance < this._targetSquareDistance;
		}



		/// <summary>
		/// Convert measurement SourcePoint according the scope type, distance and geometry.
		/// </summary>
		/// <param name="sourcePoint"></param>
		/// <returns></returns>
		public ResultPoint Translate(ResultPoint sourcePoint)
		{

			if ( sourcePoint == null )
			{
				// A null input yields null, logged at Info level.
				Log.Info("Translate sourcePoint == null !!");
				return null;
			}

			/// <summary>
			/// Result to return. Givenresult or newly assotiated results
			/// </summary>
			ResultPoint returnResult = null;


			/// <summary>
			/// No translation required. Not defined or same distance as required. Return given result
			/// </summary>
			if ( !this._IsValid() )
			{
				returnResult = sourcePoint;
			}
			else
			{
				/// <summary>
				/// Calculations based on square of the distance, for those who require that.
				/// </summary>
				Double squareSourceDistance = sourcePoint.Distance;
				squareSourceDistance *= sourcePoint.Distance;
				// A source distance of 1 mm or less cannot be rescaled, so the point is passed
				// through.
				if ( squareSourceDistance < MinSquareDistance)
				{
					returnResult = sourcePoint;
				}
				else
				{
					Double translateCosFactor = 1.0;
					if ( this._targetGeometry == GeometryType.Screen )
					{
						// The angle here always comes from the point's own X/Y. The fixed position
						// is applied only in UnitFactor.
						translateCosFactor = Math.Cos(sourcePoint.X * Pid180) * Math.Cos(sourcePoint.Y * Pid180);
						// Cosine-cubed screen correction: the product of the two angle cosines,
						// raised to the third power. X and Y are in degrees. Example: X = 30, Y =
						// 0 gives 0.866, cubed about 0.65. On a sphere the factor stays 1.
						translateCosFactor = translateCosFactor * translateCosFactor * translateCosFactor;
					}


					switch ( this._targetUnit )
					{

						case Result.ResultUnit.Lux:

							switch ( sourcePoint.Unit )
							{
								case Result.ResultUnit.Lux:
									// Lux to lux rescales by the inverse square of distance.
									// Example: 100 lux at 10 m with a 25 m target gives 100 * 100
									// / 625 = 16 lux.
									Double luxFlux = sourcePoint.E * translateCosFactor * squareSourceDistance / this._targetSquareDistance;
									returnResult = new ResultPoint( sourcePoint.Status, this._targetDistance, this._targetUnit, sourcePoint.X, sourcePoint.Y, (float)luxFlux, sourcePoint.InvalidE );
									break;

								case Result.ResultUnit.Candela:
									// Candela to lux divides by the target distance squared.
									// Example: 1000 cd at 25 m gives 1000 / 625 = 1.6 lux.
									Double luxLux = sourcePoint.E * translateCosFactor / this._targetSquareDistance;
									returnResult = new ResultPoint( sourcePoint.Status, this._targetDistance, this._targetUnit, sourcePoint.X, sourcePoint.Y, (float)luxLux, sourcePoint.InvalidE );
									break;


								case Result.ResultUnit.CdProQm:
									// Divided by pi with no distance or cosine factor, so the
									// scope distance and geometry do not affect this case.
									Double luxCdProM2 = sourcePoint.E * 1 / Math.PI;
									returnResult = new ResultPoint( sourcePoint.Status, this._targetDistance, this._targetUnit, sourcePoint.X, sourcePoint.Y, ( float ) luxCdProM2, sourcePoint.InvalidE );
									break;


								default:
									Log.Warn( string.Format( "No translation defined for source unit {0} to target unit {1}. Returning source", sourcePoint.Unit, this._targetUnit ) );
									returnResult = sourcePoint;
									break;
							}
							break;



						case Result.ResultUnit.Candela:

							switch ( sourcePoint.Unit )
							{
								case Result.ResultUnit.Lux:
									// Lux times the source distance squared gives candela.
									// Example: 16 lux at 25 m gives 16 * 625 = 10000 cd. The
									// target distance is only recorded on the result.
									Double candelaFlux = sourcePoint.E * translateCosFactor * squareSourceDistance;
									returnResult = new ResultPoint( sourcePoint.Status, this._targetDistance, this._targetUnit, sourcePoint.X, sourcePoint.Y, ( float ) candelaFlux, sourcePoint.InvalidE );
									break;


								case Result.ResultUnit.Candela:
									Double candelaCandela = sourcePoint.E * translateCosFactor;
									returnResult = new ResultPoint( sourcePoint.Status, this._targetDistance, this._targetUnit, sourcePoint.X, sourcePoint.Y, ( float ) candelaCandela, sourcePoint.InvalidE );
									break;


								case Result.ResultUnit.Millicandela:
									// Example: 1500 mcd gives 1.5 cd. No cosine factor is applied
									// in this case.
									Double localMullicandelaCandela = sourcePoint.E / 1000f;
									returnResult = new ResultPoint( sourcePoint.Status, this._targetDistance, this._targetUnit, sourcePoint.X, sourcePoint.Y, ( float ) (localMullicandelaCandela), sourcePoint.InvalidE );
									break;


								default:
									Log.Warn( string.Format( "No translation defined for source unit {0} to target unit {1}. Returning source", sourcePoint.Unit, this._targetUnit ) );
									returnResult = sourcePoint;
									break;
							}
							break;


						case Result.ResultUnit.Millicandela:
							switch ( sourcePoint.Unit )
							{
								case Result.ResultUnit.Candela:
									// Example: 1.5 cd gives 1500 mcd. No cosine factor is applied
									// in this case.
									Double milliCandelaToCandela = sourcePoint.E * 1000;
									returnResult = new ResultPoint( sourcePoint.Status, this._targetDistance, this._targetUnit, sourcePoint.X, sourcePoint.Y, ( float ) milliCandelaToCandela, sourcePoint.InvalidE );
									break;


								default:
									Log.Warn( string.Format( "No translation defined for source unit {0} to target unit {1}. Returning source", sourcePoint.Unit, this._targetUnit ) );
									returnResult = sourcePoint;
									break;
							}
							break;

						default:
							// Default to source
							Log.Warn( string.Format( "No translation defined for source unit {0} to target unit {1}. Returning source", sourcePoint.Unit, this._targetUnit ) );
							returnResult = sourcePoint;
							break;
					}
				}
			}

			// returnResult is non-null here because every branch above assigns it.
			Log.Info( string.Format( "Source {0} {1} {2} ==> Target {3} {4} {5}", sourcePoint.E, sourcePoint.Unit, sourcePoint.Distance, returnResult.E, returnResult.Unit, returnResult.Distance ) );
			return returnResult;
		}


		/// <summary>
		/// Get the inverse Scale factors for the inverse squared agreement of the standard light sources
		/// </summary>
		/// <param name="sourceDistance">Distance of the measurement</param>
		/// <param name="sourceUnit">Unit of the apsolute measurement</param>
		/// <param name="xPos"></param>
		/// <param name="yPos"></param>
		/// <returns></returns>
		public float UnitFactor(float sourceDistance, Result.ResultUnit sourceUnit, float xPos, float yPos)
		{

			/// <summary>
			/// Unit Factor is generally 1f
			/// </summary>
			float unitFactor = 1f;


			/// <summary>
			/// No geometry so no change factor
			/// </summary>
			if ( this._targetUnit == Result.ResultUnit.Unknown || this._targetSquareDistance < MinSquareDistance )
			{
				return unitFactor;
			}


			/// <summary>
			/// Distance for the calculation
			/// </summary>
			Double squareSourceDistance = sourceDistance;
			squareSourceDistance *= sourceDistance;
			if ( squareSourceDistance < MinSquareDistance )
			{
				return unitFactor;
			}


			/// <summary>
			/// Actual position for the calculation
			/// </summary>
			float realPosX = xPos;
			float realPosY = yPos;
			// A fixed position replaces the measured angles for the cosine factor.
			if ( this._targetFixPosition )
			{
				realPosX = this._targetX;
				realPosY = this._targetY;
			}


			/// <summary>
			/// cos factor for calculation
			/// </summary>
			Double translateCosFactor = 1.0;
			if ( this._targetGeometry == GeometryType.Screen )
			{
				Double xytmp = Math.Cos(realPosX * Pid180) * Math.Cos(realPosY * Pid180);
				translateCosFactor = xytmp * xytmp * xytmp;
			}

			//..Standard Geblokte System
			if ( this._targetUnit == Result.ResultUnit.Lux )
			{
				if ( sourceUnit == Result.ResultUnit.Lux )
				{
					// The result multiplies a measured value. Example: Lux at 10 m to a 25 m Lux
					// target on a sphere gives 100 / 625 = 0.16.
					unitFactor = ( float ) (translateCosFactor * squareSourceDistance / this._targetSquareDistance);
				}
				else if ( sourceUnit == Result.ResultUnit.Candela )
				{
					unitFactor = (float)(translateCosFactor / this._targetSquareDistance);
				}
			}
			else if ( this._targetUnit == Result.ResultUnit.Candela)
			{
				if ( sourceUnit == Result.ResultUnit.Lux )
				{
					unitFactor = ( float ) (translateCosFactor * squareSourceDistance);
				}
				else if ( sourceUnit == Result.ResultUnit.Candela )
				{
					unitFactor = (float)translateCosFactor;
				}
			}
			
			// Unit pairs not handled above keep the factor 1.
			return unitFactor;
		}



		public ResultPointReaim Translate( ResultPointReaim sourcePointReaim )
		{
			if ( sourcePointReaim == null )
			{
				return null;
			}


			//..No translation required
			if ( this._targetSquareDistance < MinSquareDistance )
			{
				return sourcePointReaim;
			}


			/// <summary>
			/// Calculations based on square of the distance, for those who require that.
			/// </summary>
			Double squareSourceDistance = sourcePointReaim.Distance;
			squareSourceDistance *= sourcePointReaim.Distance;


			/// <summary>
			/// Version of the fase method when dealing with very small distance (means that the Measured Area is most probably smaller then one pixel at the distance)
			/// We do not calculate any value and return the given one.
			/// </summary>
			if ( squareSourceDistance < MinSquareDistance)
			{
				return sourcePointReaim;
			}


			// Convert 
			ResultPoint sourcePoint = new ResultPoint( sourcePointReaim.Status, sourcePointReaim.Distance, sourcePointReaim.Unit, sourcePointReaim.X, sourcePointReaim.Y, sourcePointReaim.E, sourcePointReaim.InvalidE );
			// Min and max points are always marked valid (InvalidE false), whatever the source
			// flag.
			ResultPoint sourcePointMin = new ResultPoint( sourcePointReaim.Status, sourcePointReaim.Distance, sourcePointReaim.Unit, sourcePointReaim.Xmin, sourcePointReaim.Ymin, sourcePointReaim.Emin, false );
			ResultPoint sourcePointMax = new ResultPoint( sourcePointReaim.Status, sourcePointReaim.Distance, sourcePointReaim.Unit, sourcePointReaim.Xmax, sourcePointReaim.Ymax, sourcePointReaim.Emax, false );

			
			ResultPoint returnunitPoint = Translate( sourcePoint );
			ResultPoint returnunitPointMin = Translate( sourcePointMin );
			ResultPoint returnunitPointMax = Translate( sourcePointMax );
			// Reference result built through the single-point Translate. It keeps the source
			// min/max positions and is used below only to cross-check the direct calculation.
			ResultPointReaim returnunitPointReaim = new ResultPointReaim( sourcePointReaim.Status, returnunitPoint, sourcePointReaim.Xmin, sourcePointReaim.Ymin, returnunitPointMin.E, sourcePointReaim.Xmax, sourcePointReaim.Ymax, returnunitPointMax.E );

			/// <summary>
			/// Calculate the results. We will check below that all results are calculated (no final default present).
			/// </summary>
			ResultPointReaim returnResult = null;
			Double localLux;
			Double luxmin;
			Double luxmax;
			Double translateCosFactor = 1.0;
			Double translateCosFactorMin = 1.0;
			Double translateCosFactorMax = 1.0;



			if ( this._targetGeometry == GeometryType.Screen )
			{

				//Means it is Reaim or PGW type point. This is a more complex calculation
				double xytmp = Math.Cos(sourcePointReaim.X * Pid180) * Math.Cos(sourcePointReaim.Y * Pid180);
				translateCosFactor = xytmp * xytmp * xytmp;
				xytmp = Math.Cos(sourcePointReaim.Xmin * Pid180) * Math.Cos( sourcePointReaim.Ymin * Pid180 );
				translateCosFactorMin = xytmp * xytmp * xytmp;
				xytmp = Math.Cos( sourcePointReaim.Xmax * Pid180 ) * Math.Cos( sourcePointReaim.Ymax * Pid180 );
				translateCosFactorMax = xytmp * xytmp * xytmp;
			}


			//..Based on new units
			switch ( this._targetUnit )
			{

				// Target result in Lux
				case Result.ResultUnit.Lux:

					// Switch alll translation possibilities
					switch ( sourcePointReaim.Unit )
					{
						
						case Result.ResultUnit.Lux:
							localLux = sourcePointReaim.E * translateCosFactor * squareSourceDistance / this._targetSquareDistance;
							luxmin = sourcePointReaim.Emin * translateCosFactorMin * squareSourceDistance / this._targetSquareDistance;
							luxmax = sourcePointReaim.Emax * translateCosFactorMax * squareSourceDistance / this._targetSquareDistance;
							returnResult = new ResultPointReaim( sourcePointReaim.Status, this._targetDistance, this._targetUnit, sourcePointReaim.X, sourcePointReaim.Y, ( float ) localLux, sourcePointReaim.Xmin, sourcePointReaim.Ymin, ( float ) luxmin, sourcePointReaim.Xmax, sourcePointReaim.Ymax, ( float ) luxmax );
							break;


						case Result.ResultUnit.Candela:
							localLux = sourcePointReaim.E * translateCosFactor / this._targetSquareDistance;
							luxmin = sourcePointReaim.Emin * translateCosFactorMin / this._targetSquareDistance;
							luxmax = sourcePointReaim.Emax * translateCosFactorMax / this._targetSquareDistance;
							returnResult = new ResultPointReaim( sourcePointReaim.Status, this._targetDistance, this._targetUnit, sourcePointReaim.X, sourcePointReaim.Y, ( float ) localLux, sourcePointReaim.Xmin, sourcePointReaim.Ymin, ( float ) luxmin, sourcePointReaim.Xmax, sourcePointReaim.Ymax, ( float ) luxmax );
							break;


						//..Requested conversion was not implemented
						default:
							Log.Warn( string.Format( "No translation defined for source unit {0}", sourcePointReaim.Unit ) );
							break;
					}

				break;



				case Result.ResultUnit.Candela:

					switch ( sourcePointReaim.Unit )
					{
						
						case Result.ResultUnit.Lux:
							localLux = sourcePointReaim.E * translateCosFactor * squareSourceDistance;
							luxmin = sourcePointReaim.Emin * translateCosFactorMin * squareSourceDistance;
							luxmax = sourcePointReaim.Emax * translateCosFactorMax * squareSourceDistance;
							returnResult = new ResultPointReaim( sourcePointReaim.Status, this._targetDistance, this._targetUnit, sourcePointReaim.X, sourcePointReaim.Y, ( float ) localLux, sourcePointReaim.Xmin, sourcePointReaim.Ymin, ( float ) luxmin, sourcePointReaim.Xmax, sourcePointReaim.Ymax, ( float ) luxmax );
							break;


						case Result.ResultUnit.Candela:
							localLux = sourcePointReaim.E * translateCosFactor;
							luxmin = sourcePointReaim.Emin * translateCosFactorMin;
							luxmax = sourcePointReaim.Emax * translateCosFactorMax;
							returnResult = new ResultPointReaim( sourcePointReaim.Status, this._targetDistance, this._targetUnit, sourcePointReaim.X, sourcePointReaim.Y, ( float ) localLux, sourcePointReaim.Xmin, sourcePointReaim.Ymin, ( float ) luxmin, sourcePointReaim.Xmax, sourcePointReaim.Ymax, ( float ) luxmax );
							break;



						default:
							Log.Warn( string.Format( "No translation defined for source unit {0}", sourcePointReaim.Unit ) );
							break;
					}

				break;



				default:
					Log.Warn( string.Format( "No translation defined for target unit {0}", this._targetUnit ) );
				break;
			}



			// Null means no conversion was defined for this unit pair.
			if ( returnResult == null )
			{
				return sourcePointReaim;
			}


			//..Check for
			if ( returnResult.Emax != returnunitPointReaim.Emax )
			{
				Log.Warn( string.Format( "Translate produced not the expected result: {0} vs. {1}", returnunitPointReaim.Emax, returnResult.Emax ) );
				return returnResult;
			}


			//..Check for
			if ( returnResult.Emin != returnunitPointReaim.Emin )
			{
				Log.Warn( string.Format( "Translate produced not the expected result: {0} vs. {1}", returnunitPointReaim.Emin, returnResult.Emin ) );
				return returnResult;
			}


			//..Checkdifference between returnpoint end final translation
			if ( returnResult.E != returnunitPointReaim.E )
			{
				Log.Warn( string.Format( "Translate produced not the expected result: {0} vs. {1}", returnunitPointReaim.E, returnResult.E ) );
				return returnResult;
			}


			//..Return the converted point
			return returnResult;
		}


		/// <summary>
		/// Test for checking if this scope is valid.
		/// </summary>
		/// <returns></returns>
		public bool IsValid()
		{
			return ValidScope( this );
		}



		/// <summary>
		/// Check the axist scope if it is valid
		/// </summary>
		/// <param name="scope"></param>
		/// <returns></returns>
		public static bool ValidScope( Scope scope )
		{
			// Do we have a scope
			if ( scope == null )
			{
				Log.Warn("Invalid Scope: this.Scope == null");
				return false;
			}

			// Check the scope
			if ( scope.TargetUnit != Result.ResultUnit.Candela && scope.TargetDistance <= 0 )
			{
				Log.Warn("Invalid Scope: this.Scope.TargetDistance <= 0");
				return false;
			}

			// Check the messageheader
			if ( scope.TargetUnit == Result.ResultUnit.None )
			{
				Log.Warn("Invalid Scope: this.Scope.TargetUnit == Result.ResultUnit.None");
				return false;
			}

			// Check the messageheader
			if ( scope.TargetUnit == Result.ResultUnit.Unknown )
			{
				Log.Warn("Invalid Scope: this.Scope.TargetUnit == Result.ResultUnit.Unknown");
				return false;
			}

			// Check the messageheader
			if ( scope.TargetUnit == Result.ResultUnit.Hertz )
			{
				Log.Warn("Invalid Scope: this.Scope.TargetUnit == Result.ResultUnit.Hertz");
				return false;
			}

			// OK
			return true;
		}



		/// <summary>
		/// Single shared instance. Calling _SetScope on it changes it for every user.
		/// </summary>
		public static Scope Candela25m = new Scope(Result.ResultUnit.Candela, 25f);



		/// <summary>
		/// Equality compares distance, unit and geometry only. The fixed-position flag and X/Y are
		/// not compared.
		/// </summary>
		public bool Equals(Scope other)
		{
			if ( other == null )
			{
				return false;
			}

			// Exact float comparison, so 25f and a computed 24.9999f differ.
			if ( other.TargetDistance != this.TargetDistance )
			{
				return false;
			}

			if ( other.TargetUnit != this.TargetUnit )
			{
				return false;
			}

			if ( other.TargetGeometry != this.TargetGeometry )
			{
				return false;
			}

			// All is OK
			return true;
		}



		public override bool Equals(object obj)
		{
			if ( !( obj is Scope ) )
			{
				return false;
			}

			return this.Equals( ( Scope ) obj );
		}



		public static bool operator ==(Scope obj1, Scope obj2)
		{
			// If both null
			if ( object.ReferenceEquals( obj1, obj2 ) )
			{
				return true;
			}

			// Check for first object null
			if ( ( object ) obj1 == null )
			{
				return false;
			}

			// Check for second object null
			if ( ( object ) obj2 == null )
			{
				return false;
			}

			// Both are not null and not the same so call the method
			return obj1.Equals( obj2 );
		}



		public static bool operator !=(Scope obj1, Scope obj2)
		{
			return !(obj1 == obj2);
		}



		public override int GetHashCode()
		{
			return base.GetHashCode();
		}



		public override string ToString()
		{
			return string.Format("{0} in {1}m distance on {2}", TargetUnit, TargetDistance, TargetGeometry);
		}

	}
}
