/*
 * Builds one predicate expression over SoftwareComponentFilter from the user's saved update-filter
 * settings. GetFilterExpression walks three groups of options: recommended level, update type and
 * device category. In each group it folds the selected options into one OR-combined expression
 * through GetExpressionWithOrOperation, starting from null. The three group results are then
 * joined with AND through GetExpressionWithAndOperation, which skips null sides, so a group with
 * nothing selected places no restriction. The settings are read on every call, so the result
 * reflects their values at that moment.
 */
using Torritix.Obviria.FrameworkCore.ObjectExtension;
using Torritix.Obviria.Update;
using System;
using System.Linq.Expressions;
using Filters = Torritix.Obviria.UpdateClient.Filters;
using UserSettings = Torritix.Obviria.UserSettings.Configuration.Settings;

namespace Torritix.App.Core.UpdateFilters
{
    public static class UpdateFilters
    {
        /// <summary>
        /// Returns null when no option in any of the three groups is selected, so the caller gets
        /// no predicate instead of one that rejects everything; otherwise it returns the AND of the
        /// groups that have at least one selection.
        /// </summary>
        public static Expression<Predicate<SoftwareComponentFilter>> GetFilterExpression()
        {
            // Each group accumulator starts as null, meaning nothing selected yet; the first
            // selected option in a group replaces the null instead of being ORed with it.
            Expression<Predicate<SoftwareComponentFilter>> recommendedLevelList = null;
            // The order of the calls within a group only sets the order of the OR operands, e.g.
            // with Application and Driver selected the result is AppComponentType OR
            // DriverComponentType.
            Expression<Predicate<SoftwareComponentFilter>> updateTypeList = null;
            Expression<Predicate<SoftwareComponentFilter>> deviceCategoryList = null;

            #region Recommended Level
            //Compare for Critical updates
            recommendedLevelList = GetExpressionWithOrOperation(
                    recommendedLevelList,
                    UserSettings.UpdateFilter.RecommendedLevel.IsCriticalUpdatesSelected,
                    Filters.CriticalCriticality);

            //Compare for Optional updates
            recommendedLevelList = GetExpressionWithOrOperation(
                   recommendedLevelList,
                   UserSettings.UpdateFilter.RecommendedLevel.IsOptionalUpdatesSelected,
                   Filters.OptionalCriticality);

            //Compare for Recommended updates
            recommendedLevelList = GetExpressionWithOrOperation(
                   recommendedLevelList,
                   UserSettings.UpdateFilter.RecommendedLevel.IsRecommendedUpdatesSelected,
                   Filters.RecommendedCriticality);

            //Compare for Security updates
            recommendedLevelList = GetExpressionWithOrOperation(
                   recommendedLevelList,
                   UserSettings.UpdateFilter.RecommendedLevel.IsSecurityUpdatesSelected,
                   Filters.SecurityCriticality);
            #endregion

            #region Update Type
            //Compare for Application components
            updateTypeList = GetExpressionWithOrOperation(
                   updateTypeList,
                   UserSettings.UpdateFilter.UpdateType.IsApplicationSelected,
                   Filters.AppComponentType);

            //Compare for BIOS components
            updateTypeList = GetExpressionWithOrOperation(
                   updateTypeList,
                   UserSettings.UpdateFilter.UpdateType.IsBiosSelected,
                   Filters.BiosComponentType);

            //Compare for Drivers components
            updateTypeList = GetExpressionWithOrOperation(
                   updateTypeList,
                   UserSettings.UpdateFilter.UpdateType.IsDriverSelected,
                   Filters.DriverComponentType);

            //Compare for Firmware components
            updateTypeList = GetExpressionWithOrOperation(
                   updateTypeList,
                   UserSettings.UpdateFilter.UpdateType.IsFirmwareSelected,
                   Filters.FirmwareComponentType);

            //Compare Other components
            updateTypeList = GetExpressionWithOrOperation(
                   updateTypeList,
                   UserSettings.UpdateFilter.UpdateType.IsUpdateTypeOtherSelected,
                   Filters.OtherComponentTypes);

            //Compare for Utility components
            updateTypeList = GetExpressionWithOrOperation(
                   updateTypeList,
                   UserSettings.UpdateFilter.UpdateType.IsUtilitySelected,
                   Filters.UtilityComponentType);
            #endregion

            #region Device Category
            //Compare for Audio Category
            deviceCategoryList = GetExpressionWithOrOperation(
                   deviceCategoryList,
                   UserSettings.UpdateFilter.DeviceCategory.IsAudioSelected,
                   Filters.AudioCategory);

            //Compare for Chipset Category
            deviceCategoryList = GetExpressionWithOrOperation(
                   deviceCategoryList,
                   UserSettings.UpdateFilter.DeviceCategory.IsChipsetSelected,
                   Filters.ChipSetCategory);

            //Compare for Other Categories
            deviceCategoryList = GetExpressionWithOrOperation(
                   deviceCategoryList,
                   UserSettings.UpdateFilter.DeviceCategory.IsDeviceCategoryOtherSelected,
                   Filters.OtherCategories);

            //Compare for Input Category
            deviceCategoryList = GetExpressionWithOrOperation(
                   deviceCategoryList,
                   UserSettings.UpdateFilter.DeviceCategory.IsInputSelected,
                   Filters.InputCategory);

            //Compare for Network Category
            deviceCategoryList = GetExpressionWithOrOperation(
                   deviceCategoryList,
                   UserSettings.UpdateFilter.DeviceCategory.IsNetworkSelected,
                   Filters.NetworkCategory);

            //Compare for Storage Category
            deviceCategoryList = GetExpressionWithOrOperation(
                   deviceCategoryList,
                   UserSettings.UpdateFilter.DeviceCategory.IsStorageSelected,
                   Filters.StorageCategory);

            //Compare for Video Category
            deviceCategoryList = GetExpressionWithOrOperation(
                   deviceCategoryList,
                   UserSettings.UpdateFilter.DeviceCategory.IsVideoSelected,
                   Filters.VideoCategory);
            #endregion

            // Seeding the chain with null makes the innermost call return recommendedLevelList
            // unchanged. Example: Critical and Security selected, no update type selected and
            // Audio selected gives (Critical OR Security) AND Audio, because the null
            // updateTypeList is skipped by the middle call.
            return GetExpressionWithAndOperation(
                    GetExpressionWithAndOperation(
                        GetExpressionWithAndOperation(null, recommendedLevelList), updateTypeList), deviceCategoryList);
        }

        /// <summary>
        /// This method used to get expressions from two list of expression
        /// </summary>
        /// <param name="firstExpression">First expression</param>
        /// <param name="secondExpression">Secondd expressionss</param>
        /// <returns>Linq lambda expression</returns>
        private static Expression<Predicate<SoftwareComponentFilter>> GetExpressionWithAndOperation(Expression<Predicate<SoftwareComponentFilter>> firstExpression, Expression<Predicate<SoftwareComponentFilter>> secondExpression)
        {
            // A null side stands for a group with no selections, so the other side is returned
            // alone; if both sides are null the result is null.
            if (firstExpression == null)
            {
                return secondExpression;
            }
            else if (secondExpression == null)
            {
                return firstExpression;
            }
            // Reached only when both sides are non-null; joining them is left to the And extension
            // from the imported ObjectExtension namespace.
            return firstExpression.And(secondExpression);
        }

        /// <summary>
        /// This method used to get expressions from one lists of expression and expression.
        /// </summary>
        /// <param name="firstExpression">First expression</param>
        /// <param name="isSelected">Boolean</param>
        /// <param name="secondExpression">Secondd expressions</param>
        /// <returns>Linq lambda expression</returns>
        private static Expression<Predicate<SoftwareComponentFilter>> GetExpressionWithOrOperation(Expression<Predicate<SoftwareComponentFilter>> firstExpression, bool isSelected, Expression<Predicate<SoftwareComponentFilter>> secondExpression)
        {
            // The & operator evaluates both operands, which for two bools gives the same result as
            // &&; the first selected option in a group seeds the accumulator here.
            if (firstExpression == null & isSelected)
            {
                return secondExpression;
            }
            else if (isSelected)
            {
                // Later selected options are appended one at a time, so n selected options give
                // n-1 Or calls, e.g. three selected give (a Or b) Or c.
                return firstExpression.Or(secondExpression);
            }
            // An unselected option leaves the accumulator as it was, which is still null if
            // nothing earlier in the group was selected.
            return firstExpression;
        }
    }
}
