/*
 * Resets the goniometer, then reads the moving-table position to learn whether the table's
 * initialisation is done, and stores the answer in the persisted MovingTableInitDone property.
 * When it is not done, a console line is written and the goniometer's completion state is set to
 * show a dialog. The property object is created on first access from its field GUID.
 */
using System;
using TORDAVAN.General;
using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.Data.Blocks;
using TORDAVAN.UserClient.Devices;
using VELNENEX.Core;



namespace TORDAVAN.UserClient.Commands
{
  public class InitGonio: Command
  {
    public const string _ClassIDString = "14809099-17a2-4c1b-8cc5-a38c4348f11c";


    public static readonly ObjectID _ClassID = 
      new ObjectID("14809099-17a2-4c1b-8cc5-a38c4348f11c");



    //Generierter Code

    
    public static readonly System.Guid _fieldID_MovingTableInitDone = new System.Guid("c75b62c1-8f98-4fcf-adde-2fecfbd98513");
    /// <summary>
    /// Created lazily by _prop_MovingTableInitDone and stays null until first accessed.
    /// </summary>
    private VELNENEX.Core.IValueProperty<bool> _m_prop_MovingTableInitDone;

  
  public InitGonio( IComplexProperty parent ) : base( parent )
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
        return CommandState.csError;
     }

     if (StartExecuting(labor))
     {
        gonio._Reset();
        var resultTable = gonio._ReadTablePosition();
        // Any result that is not a ResultTable, including null, counts as initialised, so no
        // dialog is requested.
        if (!(resultTable is ResultTable))
        {
           MovingTableInitDone = true;
        }
        else
        {
           ResultTable result = (ResultTable)resultTable;
           MovingTableInitDone = result.InitDone;

        }        

        if (!MovingTableInitDone)
        {
           Console.WriteLine("MovingTableInit NOT done");
           gonio._SetCompletionState(CompletionState.csShowDialog);
        }


        // The state is csDone in both cases; only the console line and the completion state mark
        // the uninitialised case.
        m_ExecuteState = CommandState.csDone;
     }      
     return StopExecuting(labor);
  }

  public virtual VELNENEX.Core.IValueProperty<bool> _prop_MovingTableInitDone 
  { 
    get { 
        if(_m_prop_MovingTableInitDone == null)
        {        
            _CreateProperty<VELNENEX.Core.IValueProperty<bool>>( _fieldID_MovingTableInitDone, ref _m_prop_MovingTableInitDone ); 
        }
        return _m_prop_MovingTableInitDone;
    }
    set { _m_prop_MovingTableInitDone = value; }
  }

  /// <summary>
  /// Execute overwrites this on every successful start; before that it returns whatever the
  /// persisted property holds.
  /// </summary>
  public bool MovingTableInitDone 
  { 
    get { return _prop_MovingTableInitDone.Value; }
    set { _prop_MovingTableInitDone.Value = value; }
  }

  }
}
