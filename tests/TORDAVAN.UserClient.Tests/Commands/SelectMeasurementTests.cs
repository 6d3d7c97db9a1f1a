/*
 * Builds a tree of Dictionary folders that hold CopyCollection groups of Measurement objects, then
 * runs a SelectMeasurement search over the tree. Each test prepares the search in the same order:
 * ResetProperties, then the customer and date filters, then Reset with the start folder and a
 * maximum count. After that, InternHandler is enumerated. The results are read up to the first
 * invalid ID, and the search's own ID is dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TORDAVAN.UserClient.Commands;
using TORDAVAN.UserClient.Management;
using VELNENEX.Core;
using Xunit;

namespace TORDAVAN.UserClient.Tests.CommandTests
{
    /// <summary> Measurement search through the folders of a repository </summary>
    public class SelectMeasurementTests : IDisposable
    {
        private readonly LabFixture _f = new LabFixture();

        public void Dispose() => _f.Dispose();

        /// <summary>
        /// Each measurement is wrapped in a new CopyCollection, and that collection is appended to
        /// the folder. The search therefore has to look inside collections as well as subfolders.
        /// </summary>
        private Measurement Stored(Dictionary folder, ObjectID customer, DateTime date)
        {
            var measurement = _f.Create<Measurement>(Measurement._ClassID);
            measurement.Customer = customer;
            measurement.DateTime = date;
            var collection = _f.Create<CopyCollection>(CopyCollection._ClassID);
            collection.Groups.Append(measurement);
            folder.Objects.Append(collection);
            return measurement;
        }

        [Fact]
        public void Search_finds_the_measurements_of_a_customer_within_the_dates()
        {
            var root = _f.Create<Dictionary>(Dictionary._ClassID);
            var sub = _f.Create<Dictionary>(Dictionary._ClassID);
            root.Objects.Append(sub);
            ObjectID customerA = ObjectID.New(), customerB = ObjectID.New();
            // The wanted measurement lies in a subfolder, so finding it requires the search to
            // descend below root.
            var wanted = Stored(sub, customerA, new DateTime(2024, 5, 3, 10, 0, 0));
            // This one falls on the same day but belongs to customer B, so the customer filter
            // must reject it.
            Stored(sub, customerB, new DateTime(2024, 5, 3, 11, 0, 0));
            Stored(root, customerA, new DateTime(2023, 1, 1));       // before the date range

            var search = _f.Create<SelectMeasurement>(SelectMeasurement._ClassID);
            search.ResetProperties();
            search.Customer = customerA;
            search.DateFrom = new DateTime(2024, 5, 1);
            // DateUntil is the start of the end day, yet the wanted measurement falls later that
            // day. The test therefore expects measurements later on the until day to still match.
            search.DateUntil = new DateTime(2024, 5, 3);
            // The second argument is the maximum count; ten is well above the single expected
            // match.
            search.Reset(root.ObjectID, 10);

            // InternHandler is consumed lazily. TakeWhile stops at the first invalid ID, and Where
            // removes entries equal to the search's own ObjectID.
            var found = search.InternHandler().TakeWhile(id => id.IsValid()).Where(id => id != search.ObjectID).ToList();

            Assert.Equal(new List<ObjectID> { wanted.ObjectID }, found);
        }

        [Fact]
        public void Search_stops_at_the_maximum_count()
        {
            var root = _f.Create<Dictionary>(Dictionary._ClassID);
            ObjectID customer = ObjectID.New();
            // Three matching measurements, one hour apart, all inside the date range.
            for (int i = 0; i < 3; i++)
                Stored(root, customer, new DateTime(2024, 5, 2, 10 + i, 0, 0));

            var search = _f.Create<SelectMeasurement>(SelectMeasurement._ClassID);
            search.ResetProperties();
            search.Customer = customer;
            search.DateFrom = new DateTime(2024, 5, 1);
            search.DateUntil = new DateTime(2024, 5, 3);
            // A maximum of 2 against three matches, so the search must stop after the second.
            search.Reset(root.ObjectID, 2);

            var found = search.InternHandler().TakeWhile(id => id.IsValid()).Where(id => id != search.ObjectID).ToList();

            Assert.Equal(2, found.Count);
        }
    }
}
