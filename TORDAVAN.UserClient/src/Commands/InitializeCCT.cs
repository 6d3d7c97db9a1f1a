/*
 * Passes three float values X, Y and Z, each with its Accept flag, to the goniometer's
 * moving-table initialisation and marks the command done. Each of the six values lives in a
 * persisted property object identified by its own field GUID. The plain properties read and write
 * that object's Value. The _prop_ accessors create the object on first access through
 * _CreateProperty.
 */
using TORDAVAN.General;
using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.Data.Blocks;
using TORDAVAN.UserClient.Devices;
using VELNENEX.Core;



namespace TORDAVAN.UserClient.Commands
{
  public class InitializeCCT: Command
  {
    public const string _ClassIDString = "741fe1ca-11d7-4dca-95c5-99d5232723dc";


    public static readonly ObjectID _ClassID = 
      new ObjectID("741fe1ca-11d7-4dca-95c5-99d5232723dc");


    //Generierter Code

    
    public static readonly System.Guid _fieldID_X = new System.Guid("fcfb4bff-3b01-46c9-9420-2257391895a8");
    /// <summary>
    /// Backing fields for the property objects; each stays null until its _prop_ accessor first
    /// runs, and the GUID declared above each one identifies it to _CreateProperty.
    /// </summary>
    private VELNENEX.Core.IValueProperty<float> _m_prop_X;
    
    public static readonly System.Guid _fieldID_Y = new System.Guid("04530518-fbe5-4783-bcf7-1314226fabdc");
    private VELNENEX.Core.IValueProperty<float> _m_prop_Y;
    
    public static readonly System.Guid _fieldID_Z = new System.Guid("31024a97-d09d-4cc3-9d63-a73831cf9215");
    private VELNENEX.Core.IValueProperty<float> _m_prop_Z;
    
    public static readonly System.Guid _fieldID_AcceptX = new System.Guid("6c2b08d2-a781-4c30-bcd9-73a1f385666e");
    private VELNENEX.Core.IValueProperty<bool> _m_prop_AcceptX;
    
    public static readonly System.Guid _fieldID_AcceptY = new System.Guid("b96e91ea-7717-44eb-b795-8c4b93bdbef8");
    private VELNENEX.Core.IValueProperty<bool> _m_prop_AcceptY;
    
    public static readonly System.Guid _fieldID_AcceptZ = new System.Guid("b6062378-56a3-4e8d-aa08-d20e7f317fc1");
    private VELNENEX.Core.IValueProperty<bool> _m_prop_AcceptZ;


  
  public InitializeCCT( IComplexProperty parent ) : base( parent )
  {

  }
  
  public override void _Initialize()
  {
    //ableitende Initialisierungen
    base._Initialize();
  }



  public override ObjectID Execute( ILaboratory labor )
  {
     ILaborGoniometer gonio = labor as ILaborGoniometer;
     if (gonio == null)
     {
        // A laboratory that is not a goniometer fails before StartExecuting, so StopExecuting is
        // not called on this path.
        return CommandState.csError;
     }
     if (StartExecuting(labor))
     {
        // The argument order interleaves each coordinate with its own Accept flag: X, AcceptX, Y,
        // AcceptY, Z, AcceptZ.
        gonio._InitializeMovingTable(X, AcceptX, Y, AcceptY, Z, AcceptZ);

        // Done is set right after the call; no result from the moving-table initialisation is
        // checked here.
        m_ExecuteState = CommandState.csDone;
     }      
     return StopExecuting(labor);
  }

  /// <summary>
  /// The getter creates the property object only while the field is null; the setter can replace
  /// it, and assigning null makes the next get create a fresh one.
  /// </summary>
  public virtual VELNENEX.Core.IValueProperty<float> _prop_X 
  { 
    get { 
        if(_m_prop_X == null)
        {        
            _CreateProperty<VELNENEX.Core.IValueProperty<float>>( _fieldID_X, ref _m_prop_X ); 
        }
        return _m_prop_X;
    }
    set { _m_prop_X = value; }
  }

  /// <summary>
  /// Reads and writes go through _prop_X, so the first access to X also creates its property
  /// object.
  /// </summary>
  public float X 
  { 
    get { return _prop_X.Value; }
    set { _prop_X.Value = value; }
  }

  public virtual VELNENEX.Core.IValueProperty<float> _prop_Y 
  { 
    get { 
        if(_m_prop_Y == null)
        {        
            _CreateProperty<VELNENEX.Core.IValueProperty<float>>( _fieldID_Y, ref _m_prop_Y ); 
        }
        return _m_prop_Y;
    }
    set { _m_prop_Y = value; }
  }

  public float Y 
  { 
    get { return _prop_Y.Value; }
    set { _prop_Y.Value = value; }
  }

  public virtual VELNENEX.Core.IValueProperty<float> _prop_Z 
  { 
    get { 
        if(_m_prop_Z == null)
        {        
            _CreateProperty<VELNENEX.Core.IValueProperty<float>>( _fieldID_Z, ref _m_prop_Z ); 
        }
        return _m_prop_Z;
    }
    set { _m_prop_Z = value; }
  }

  public float Z 
  { 
    get { return _prop_Z.Value; }
    set { _prop_Z.Value = value; }
  }

  public virtual VELNENEX.Core.IValueProperty<bool> _prop_AcceptX 
  { 
    get { 
        if(_m_prop_AcceptX == null)
        {        
            _CreateProperty<VELNENEX.Core.IValueProperty<bool>>( _fieldID_AcceptX, ref _m_prop_AcceptX ); 
        }
        return _m_prop_AcceptX;
    }
    set { _m_prop_AcceptX = value; }
  }

  /// <summary>
  /// The flags use the same lazy accessors, so the first Execute creates any of the six property
  /// objects not yet accessed.
  /// </summary>
  public bool AcceptX 
  { 
    get { return _prop_AcceptX.Value; }
    set { _prop_AcceptX.Value = value; }
  }

  public virtual VELNENEX.Core.IValueProperty<bool> _prop_AcceptY 
  { 
    get { 
        if(_m_prop_AcceptY == null)
        {        
            _CreateProperty<VELNENEX.Core.IValueProperty<bool>>( _fieldID_AcceptY, ref _m_prop_AcceptY ); 
        }
        return _m_prop_AcceptY;
    }
    set { _m_prop_AcceptY = value; }
  }

  public bool AcceptY 
  { 
    get { return _prop_AcceptY.Value; }
    set { _prop_AcceptY.Value = value; }
  }

  public virtual VELNENEX.Core.IValueProperty<bool> _prop_AcceptZ 
  { 
    get { 
        if(_m_prop_AcceptZ == null)
        {        
            _CreateProperty<VELNENEX.Core.IValueProperty<bool>>( _fieldID_AcceptZ, ref _m_prop_AcceptZ ); 
        }
        return _m_prop_AcceptZ;
    }
    set { _m_prop_AcceptZ = value; }
  }

  public bool AcceptZ 
  { 
    get { return _prop_AcceptZ.Value; }
    set { _prop_AcceptZ.Value = value; }
  }

  }
}
