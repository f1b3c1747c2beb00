using System;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using Serialize.Linq.Extensions;
using Serialize.Linq.Nodes;
using Torritix.Obviria.Update;
using Torritix.Obviria.UpdateClient;
using Xunit;

namespace Torritix.Obviria.Tests.UpdateContracts
{
    public class FilterSerializationTests
    {
        // Combines two filters the way App.Core's UpdateFilters does (predicate-builder And/Or: invoke the second on the first's parameter).
        private static Expression<Predicate<SoftwareComponentFilter>> Combine(
            Expression<Predicate<SoftwareComponentFilter>> first, Expression<Predicate<SoftwareComponentFilter>> second, bool and)
        {
            var invoked = Expression.Invoke(second, first.Parameters);
            var body = and ? Expression.AndAlso(first.Body, invoked) : Expression.OrElse(first.Body, invoked);
            return Expression.Lambda<Predicate<SoftwareComponentFilter>>(body, first.Parameters);
        }

        private static TorritixUpdatePackageInfo Update(string type, string category, Criticality criticality) =>
            new TorritixUpdatePackageInfo(Guid.NewGuid(), type + category, type, "1.0", "A00", "", criticality,
                ComponentType.Create(new ComponentTypeValue(type)), Category.Create(new CategoryValue(category)),
                true, false, null, "", 0, "", HashAlgorithm.SHA256, "", null, false, false, false, false);

        [Fact]
        public void FilterExpression_SurvivesWireRoundTrip_AndSelectsSameUpdates()
        {
            var criticality = Combine(Filters.CriticalCriticality, Filters.RecommendedCriticality, and: false);
            var type = Combine(Filters.DriverComponentType, Filters.OtherComponentTypes, and: false);
            var filter = Combine(Combine(criticality, type, and: true), Filters.NetworkCategory, and: true);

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
