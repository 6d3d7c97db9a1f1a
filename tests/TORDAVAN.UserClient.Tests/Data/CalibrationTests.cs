/*
 * Stores calibration records for a test user through CalibrationDataset and reads them back, using
 * a CombinationDatabase that the test disposes. Saving before the Hardware folder exists stores
 * nothing. After the folder is created, the later-dated of two records of one type wins on load,
 * and another type loads its own record. A type with no record loads an empty string.
 */
using System;
using ELVIFEN.L2I.Calibrations;
using TORDAVAN.UserClient.Data;
using TORDAVAN.UserClient.Tests.Combination;
using VELNENEX.Core;
using Xunit;

namespace TORDAVAN.UserClient.Tests.DataLayer
{
    /// <summary>
    /// Calibration records stored under the main user's Data/Hardware/Calibrations folder,
    /// the newest of a type loaded back.
    /// </summary>
    public class CalibrationTests : IDisposable
    {
        private readonly CombinationDatabase _db = new CombinationDatabase();
        private IRepository Repository => _db.Repository;

        public void Dispose() => _db.Dispose();

        [Fact]
        public void Newest_calibration_of_a_type_is_loaded()
        {
            // The user is a plain Dictionary; its Name is what the datasets report as Operator.
            var user = Repository.create<Dictionary>(Dictionary._ClassID, false);
            user.Name = "MainUser";
            Type wall = typeof(WallGeometryCalibrationResult);

            // without a Hardware folder nothing is stored
            CalibrationDataset.SaveCalibration(user, "early", new DateTime(2020, 1, 1), "{\"v\":0}", wall);
            Assert.Null(CalibrationDataset.GetAllCalibrationDatasets(user));

            // hardwarefolderdefinition is the path that SaveCalibration needs before it stores
            // anything.
            user.CreateAt<Dictionary>(CalibrationDataset.hardwarefolderdefinition);
            CalibrationDataset.SaveCalibration(user, "old", new DateTime(2021, 1, 1), "{\"v\":1}", wall);
            CalibrationDataset.SaveCalibration(user, "new", new DateTime(2022, 1, 1), "{\"v\":2}", wall);
            CalibrationDataset.SaveCalibration(user, "other", new DateTime(2023, 1, 1), "{\"v\":3}", typeof(PhotometryCalibrationResult));

            // Three records, because the save made before the folder existed is not counted.
            Assert.Equal(3, CalibrationDataset.GetAllCalibrationDatasets(user).Count);
            // The wall type has two records, and the one with the later timestamp is loaded.
            Assert.Equal("{\"v\":2}", CalibrationDataset.LoadCalibrationString(user, wall));
            Assert.Equal("{\"v\":3}", CalibrationDataset.LoadCalibrationString(user, typeof(PhotometryCalibrationResult)));
            // A type with no stored record gives an empty string rather than null.
            Assert.Equal("", CalibrationDataset.LoadCalibrationString(user, typeof(HeadlampCalibrationResult)));
            Assert.Equal("MainUser", CalibrationDataset.GetAllCalibrationDatasets(user)[0].Operator);
        }
    }
}
