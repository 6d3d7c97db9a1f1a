/*
 * Imports one ATF measurement file into a repository and returns the ID of the resulting command.
 * The constructor resolves the file path once. ImportATF then checks its inputs, parses the file
 * into a LimesATF object, creates a Measurement for the parsed sample and passes this context and
 * the sample to that command's _ImportLimesATF. CreateBulb and CreateCommand create objects
 * through the repository, and only ImportATF assigns it, so they depend on ImportATF having stored
 * it first. Process working-set size is logged before and after the import as a memory diagnostic.
 */
using log4net;
using TORDAVAN.UserClient.Commands;
using TORDAVAN.UserClient.Data;
using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.Devices;
using VELNENEX.Core;
using System;
using System.Diagnostics;
using System.IO;
using Tools.General;
using Tools.General.ELVIFEN;

namespace TORDAVAN.UserClient.ImportPrograms
{
    public class ImportATFContext
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private static readonly ObjectID EmptyID = new ObjectID("EEEEEEEE-EEEE-EEEE-EEEE-EEEEEEEEEEEE");

        private readonly string _importFilePath;
        protected IRepository m_Repository;
        /// <summary>
        /// Set by the constructor; stays null when the constructor returns early on an empty
        /// filename.
        /// </summary>
        public ILaborMeasurement myMeasureLabor { get; private set; }
        public ObjectID ACL { get; private set; }
        public LimesATF LimesATF { get; private set; }

        private const string UnknownID = "????????-????-????-????-????????????";

        /// <summary>
        /// With a null or empty filename nothing is stored, so _importFilePath stays null;
        /// File.Exists then returns false for it, and ImportATF logs an error and returns
        /// ObjectID.Null.
        /// </summary>
        public ImportATFContext(string filename, ILaborMeasurement myLabor)
        {
            if (string.IsNullOrEmpty(filename))
            {
                return;
            }

            myMeasureLabor = myLabor;
            _importFilePath = Path.GetFullPath(filename);
        }
        /// <summary>
        /// importiert eine *.ATF-Messung
        /// </summary>
        public ObjectID ImportATF(IRepository repository, ObjectID aclID)
        {
            // Each checked failure below logs an error and returns ObjectID.Null, so callers must
            // test the returned ID.
            if (!File.Exists(_importFilePath))
            {
                Log.Error("ATF Import file not found: " + _importFilePath);
                return ObjectID.Null;
            }
            if (repository == null)
            {
                Log.ErrorFormat("NO dictionary for import result set");
                return ObjectID.Null;
            }
            // CreateBulb and CreateCommand create their objects through m_Repository, so this
            // assignment must happen before any command asks for them.
            m_Repository = repository;
            ACL = aclID;

            Log.Info(">>>>> Import ATF : " + _importFilePath);
            long ws0 = Process.GetCurrentProcess().WorkingSet64;
            Log.InfoFormat("Process.WorkingSet64 {0} before import", ws0.BytesWithUnit());


            // A new parser is made on each call, and the public LimesATF property exposes it until
            // the Dispose call below.
            LimesATF = new LimesATF();

            if (!LimesATF.ImportATF(_importFilePath))
            {
                Log.ErrorFormat("Error in imported ATF-file found");
                return ObjectID.Null;
            }

            LimesATFsample lsample = LimesATF.Sample;

            // The sample is a LimesATFsample, so CreateCommand returns a new Measurement; a null
            // sample yields null and takes the error branch below.
            Command cmd = CreateCommand(lsample);
            if (cmd == null)
            {
                Log.ErrorFormat("Error in imported ATF-file NO Sample found");
                return ObjectID.Null;
            }
            // Passing this context gives the command access to the repository, ACL, parsed
            // LimesATF and helper methods while it reads the sample.
            cmd._ImportLimesATF(this, lsample);

            LimesATF.Dispose(); // temporary data
            Log.Info("<<<<< Import ATF : " + _importFilePath);

            ws0 = Process.GetCurrentProcess().WorkingSet64;
            Log.InfoFormat("Process.WorkingSet64 {0} after appending imported objects", ws0.BytesWithUnit());

            return cmd.ObjectID;
        }

        /// <summary>
        /// Only checks atfLamp for null and does not read its contents; every non-null lamp gets a
        /// fresh StandardBulb from the repository stored by ImportATF.
        /// </summary>
        public StandardBulb CreateBulb(LimesATFlamp atfLamp)
        {
            if (atfLamp == null)
            {
                return null;
            }
            return m_Repository.create<StandardBulb>(StandardBulb._ClassID, false);
        }

        public Command CreateCommand(LimesATFcommand atfCommand)
        {
            if (atfCommand == null)
            {
                return null;
            }
            if (atfCommand is LimesATFsample)
            {
                return m_Repository.create<Measurement>(Measurement._ClassID, false);
            }

            if (atfCommand is LimesATFprogram)
            {
                return m_Repository.create<Commands.Program>(Commands.Program._ClassID, false);
            }

            LimesATFprogramline programline = atfCommand as LimesATFprogramline;
            if (programline == null)
            {
                return null;
            }

            // The code is upper-cased first, so "scanx" and "SCANX" match alike. SCANX and SCANY
            // both yield an Area, SCANH and SCANV both yield a Scan, and any other code returns
            // null.
            switch (programline.PCode.ToUpper())
            {
                case "POINT" : return m_Repository.create<Commands.Point>(Commands.Point._ClassID, false);
                case "COLOR" : return m_Repository.create<ColorPoint>(ColorPoint._ClassID, false);
                case "MAXIMUM" : return m_Repository.create<Maximum>(Maximum._ClassID, false);
                case "SCANX": return m_Repository.create<Area>(Area._ClassID, false);
                case "SCANY": return m_Repository.create<Area>(Area._ClassID, false);
                case "SCANH": return m_Repository.create<Scan>(Scan._ClassID, false);
                case "SCANV": return m_Repository.create<Scan>(Scan._ClassID, false);
                default: return null;
            }
        }

        /// <summary>
        /// A value of 1 maps to UnitType.Cd; every other value, including 0 or a negative number,
        /// maps to UnitType.Lx.
        /// </summary>
        public ObjectID atfUnit(int unit)
        {
            if (unit == 1)
            {
                return UnitType.Cd;
            }
            return UnitType.Lx;
        }

    }

}
