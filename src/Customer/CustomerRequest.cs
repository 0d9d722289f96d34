/*
 * Pairs a customer asset with the stat requirements for one request; the constructor stores the
 * asset and a copy of the requirements struct.
 */
using System;
using Attachments;

namespace Customer
{
    [Serializable]
    public class CustomerRequest
    {
        public ScriptableCustomer scriptableCustomer;
        public AttachmentNeededStats requirements;

        public CustomerRequest(ScriptableCustomer customer, AttachmentNeededStats stats)
        {
            scriptableCustomer = customer;
            requirements = stats;
        }
    }
}
