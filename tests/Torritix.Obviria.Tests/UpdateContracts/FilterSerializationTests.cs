using System;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using Serialize.Linq.Extensions;
using Serialize.Linq.Nodes;
using Torritix.Obviria.FrameworkCore.ObjectExtension;
using Torritix.Obviria.Update;
using Torritix.Obviria.UpdateClient;
using Xunit;

namespace Torritix.Obviria.Tests.UpdateContracts
{
    public class FilterSerializationTests
    {
        private static TorritixUpdatePackageInfo Update(string type, string category, Criticality criticality) =>
            new TorritixUpdatePackageInfo(Guid.NewGuid(), type + category, type, "1.0", "A00", "", criticality,
                ComponentType.Create(new ComponentTypeValue(type)), Category.Create(new CategoryValue(category)),
                true, false, null, "", 0, "", HashAlgorithm.SHA256, "", null, false, false, false, false);

        [Fact]
        public void FilterExpression_SurvivesWireRoundTrip_AndSelectsSameUpdates()
        {
            // As App.Core's UpdateFilters combines the selected filters: Or within a group, And between groups.
            var criticality = Filters.CriticalCriticality.Or(Filters.RecommendedCriticality);
            var type = Filters.DriverComponentType.Or(Filters.OtherComponentTypes);
            var filter = criticality.And(type).And(Filters.NetworkCategory);

            // Client side: to node, through the data contract serializer as WCF sends it; service side: back to a predicate.
            var serializer = new DataContractSerializer(typeof(ExpressionNode));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, filter.ToExpressionNode());
            stream.Position = 0;
            var received = ((ExpressionNode)serializer.ReadObject(stream)).ToExpression<Predicate<SoftwareComponentFilter>>().Compile();

            var updates = new[]
            {
                Update("DRVR", "NI", Criticality.Critical),     // selected
                Update("ISVDRVR", "NI", Criticality.Recommended), // selected (driver)
                Update("XYZ", "NI", Criticality.Critical),      // selected (other type)
                Update("BIOS", "NI", Criticality.Critical),     // type not selected
                Update("DRVR", "AU", Criticality.Critical),     // category not selected
                Update("DRVR", "NI", Criticality.Optional),     // criticality not selected
            };

            var expected = updates.Select(item => filter.Compile()(new SoftwareComponentFilter(item))).ToArray();
            var actual = updates.Select(item => received(new SoftwareComponentFilter(item))).ToArray();

            Assert.Equal(new[] { true, true, true, false, false, false }, expected);
            Assert.Equal(expected, actual);
        }
    }
}
