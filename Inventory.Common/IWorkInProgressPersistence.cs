/*
 * Declares a store for unsaved model edits, keyed by model type alone for new data or by type and
 * id for existing data, with checks for whether any exists.
 */
using System.Collections.Generic;
namespace Inventory.Common
{
    public interface IWorkInProgressPersistence
    {
        TModel Get<TModel>() where TModel : IModel;
        TModel Get<TModel>(long id) where TModel : IModel;

        /// State setting
        void Save<TModel>(TModel model) where TModel : IModel;
        void Delete<TModel>() where TModel : IModel;
        void Delete<TModel>(long id) where TModel : IModel;

        /// Reactive
        bool HasDataForNew<TModel>() where TModel : IModel;
        bool HasAnyDataForExisting();
        IEnumerable<IModel> AllExistingData();
    }
}
