/*
 * Declares saving and loading of primary program options and WPF interface options, events for
 * changes to either, and generation of order and payment numbers.
 */
namespace Inventory.Common
{
    using System;

    public interface IOptionsPersistence
    {
        event EventHandler<PersistenceChangedEventArgs<PrimaryProgramOptions>> OptionsPersistenceChanged;
        event EventHandler<PersistenceChangedEventArgs<WpfInterfaceOptions>> InterfaceOptionsPersistenceChanged;
        void Save(PrimaryProgramOptions options);
        PrimaryProgramOptions GetPrimaryProgramOptions();
        void Save(WpfInterfaceOptions options);
        WpfInterfaceOptions GetWpfOptions();

        string GenerateOrderNumber();
        string GeneratePaymentNumber();
    }
}
