/*
 * Turns the update-filter options of a command line into one predicate expression over
 * SoftwareComponentFilter. When none of the three options is present, it returns the filter that
 * UpdateFilters builds from the settings. Otherwise each value of an option is looked up in a
 * fixed table of predicates keyed by option and value, and the values of one option are joined
 * with Or. The three groups are then joined with And, and a null group is skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Torritix.App.Core.UpdateFilters;
using Torritix.Obviria.FrameworkCore.ObjectExtension;
using Torritix.Obviria.Update;
using Filters = Torritix.Obviria.UpdateClient.Filters;
using O = Torritix.RALTARIO.CLI.Arguments.CommandLine.Options;

namespace Torritix.RALTARIO.CLI.Arguments
{
    /// <summary>
    /// The update filter of /scan and /applyUpdates: from -updateSeverity, -updateType and -updateDeviceCategory when
    /// any of them is given (OR within an option, AND between options, as <see cref="UpdateFilters"/> combines the
    /// settings), otherwise the filter the settings select.
    /// </summary>
    public static class CommandLineFilter
    {
        /// <summary>
        /// Keys are the option name, a colon and the value, and GetGroup builds the same key; every
        /// value that ArgumentValidator's allowed lists let through needs an entry here, or the
        /// indexer throws KeyNotFoundException. The two "others" entries differ only by their
        /// option prefix.
        /// </summary>
        private static readonly Dictionary<string, Expression<Predicate<SoftwareComponentFilter>>> _Terms =
            new Dictionary<string, Expression<Predicate<SoftwareComponentFilter>>>
            {
                { O.UpdateSeverity + ":security", Filters.SecurityCriticality },
                { O.UpdateSeverity + ":critical", Filters.CriticalCriticality },
                { O.UpdateSeverity + ":recommended", Filters.RecommendedCriticality },
                { O.UpdateSeverity + ":optional", Filters.OptionalCriticality },
                { O.UpdateType + ":bios", Filters.BiosComponentType },
                { O.UpdateType + ":firmware", Filters.FirmwareComponentType },
                { O.UpdateType + ":driver", Filters.DriverComponentType },
                { O.UpdateType + ":application", Filters.AppComponentType },
                { O.UpdateType + ":utility", Filters.UtilityComponentType },
                { O.UpdateType + ":others", Filters.OtherComponentTypes },
                { O.UpdateDeviceCategory + ":audio", Filters.AudioCategory },
                { O.UpdateDeviceCategory + ":video", Filters.VideoCategory },
                { O.UpdateDeviceCategory + ":network", Filters.NetworkCategory },
                { O.UpdateDeviceCategory + ":storage", Filters.StorageCategory },
                { O.UpdateDeviceCategory + ":input", Filters.InputCategory },
                { O.UpdateDeviceCategory + ":chipset", Filters.ChipSetCategory },
                { O.UpdateDeviceCategory + ":others", Filters.OtherCategories },
            };

        /// <summary>
        /// Builds the filter of the command line.
        /// </summary>
        /// <param name="commandLine">The command line.</param>
        /// <returns>The filter, or null for no filter.</returns>
        public static Expression<Predicate<SoftwareComponentFilter>> GetFilter(CommandLine commandLine)
        {
            // Giving any one of the three options replaces the settings filter as a whole, so the
            // other two groups are not taken from the settings.
            if (!commandLine.Has(O.UpdateSeverity) && !commandLine.Has(O.UpdateType) && !commandLine.Has(O.UpdateDeviceCategory))
            {
                return UpdateFilters.GetFilterExpression();
            }

            // Starting from null lets And take the first non-null group unchanged; if all three
            // groups are null, the result is null, meaning no filter.
            Expression<Predicate<SoftwareComponentFilter>> filter = null;
            filter = And(filter, GetGroup(commandLine, O.UpdateSeverity, ArgumentValidator.Severities));
            filter = And(filter, GetGroup(commandLine, O.UpdateType, ArgumentValidator.UpdateTypes));
            filter = And(filter, GetGroup(commandLine, O.UpdateDeviceCategory, ArgumentValidator.DeviceCategories));
            return filter;
        }

        private static Expression<Predicate<SoftwareComponentFilter>> GetGroup(CommandLine commandLine, string option, string[] allowed)
        {
            // A null list makes the whole group null, so this option adds no condition to the And.
            var values = ArgumentValidator.GetList(commandLine, option, allowed);
            if (values == null)
            {
                return null;
            }

            Expression<Predicate<SoftwareComponentFilter>> group = null;
            foreach (string value in values)
            {
                var term = _Terms[option + ":" + value];
                // Values of one option widen the match: two values such as bios and driver give
                // BiosComponentType Or DriverComponentType, and a repeated value Ors the same term
                // again without changing the result.
                group = group == null ? term : group.Or(term);
            }

            return group;
        }

        private static Expression<Predicate<SoftwareComponentFilter>> And(Expression<Predicate<SoftwareComponentFilter>> first, Expression<Predicate<SoftwareComponentFilter>> second)
        {
            // Null is the identity here: And(null, g) is g and And(f, null) is f, so an absent
            // group never narrows the filter.
            if (first == null)
            {
                return second;
            }

            return second == null ? first : first.And(second);
        }
    }
}
