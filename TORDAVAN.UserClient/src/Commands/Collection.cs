/*
 * Runs a list of child commands in order against one laboratory. It stops at the first child whose
 * state is not done, and runs a "Between" processing hook after each entry. StartExecuting decides
 * whether the list runs at all, and StopExecuting supplies the returned state.
 */
using System;
using log4net;
using VELNENEX.Core;
using TORDAVAN.UserClient;
using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.Devices;
using Tools.General.ELVIFEN;
using TORDAVAN.UserClient.VirtualGoniometer;
using Tools.General;

namespace TORDAVAN.UserClient.Commands
{
    public class Collection : ListOfCommands
    {
        public static new readonly ObjectID _ClassID = new ObjectID("a804ee79-e307-4282-85c0-11a6d3a88e07");
        public const string _ClassIDString = "a804ee79-e307-4282-85c0-11a6d3a88e07";
                
        public Collection(IComplexProperty parent) : base(parent)
        {            
        }

        /// <summary>
        /// The list result is kept in m_ExecuteState so that StopExecuting can report it; when
        /// StartExecuting refuses, the list is not run.
        /// </summary>
        public override ObjectID Execute(ILaboratory gonio)
        {
            if (StartExecuting(gonio))
            {                
                m_ExecuteState = ExecListOfMeasurements(gonio, Commands);
            }

            return StopExecuting(gonio);
        }

        /// <summary>
        /// A null or empty list returns csDone. Otherwise the result is the state of the last child
        /// that actually ran.
        /// </summary>
        public ObjectID ExecListOfMeasurements(ILaboratory gonio, IContainerValueProperty<ObjectID> cmdList)
        {
            ObjectID state = CommandState.csDone;

            if (cmdList != null)
            {
                int index = 0;
                // The loop continues only while every child so far has returned csDone, so one
                // failing or stopped child ends the list.
                while (state == CommandState.csDone && index < cmdList._Value.Count)
                {
                    IValueProperty<ObjectID> item = cmdList._Value[index];
                    // An entry whose ID does not resolve to a Command is skipped, and the current
                    // state is carried forward unchanged.
                    Command cmd = _Repository.TryGet<Command>(item.Value);
                    if (cmd != null)
                    {
                        state = cmd.Execute(gonio);
                    }

                    index++;

                    // The hook runs after every entry, including skipped ones and the last one,
                    // and only after index has moved on.
                    gonio._ExecutePrePostFinalProcessing(_ComplexType.ObjectID, "Between");
                }
            }            

            return state;
        }
    }
}
