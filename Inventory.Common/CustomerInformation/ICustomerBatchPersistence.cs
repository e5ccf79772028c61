/*
 * Declares a disposable batch scope that saves and reads customers and exposes its parent store.
 */
using System;
namespace Inventory.Common.CustomerInformation
{
    public interface ICustomerBatchPersistence : IDisposable
    {
        ICustomerPersistence Parent { get; }
        void Save(Customer customer);
        Customer Get(long customerId);
        CustomerSummary GetSummary(long customerId);
    }
}
