// Stand-in for the Enterprise Library Policy Injection block, which no registry serves. No policy
// is configured here, so an object is created as it is, with no proxy around it.
using System;

namespace Microsoft.Practices.EnterpriseLibrary.PolicyInjection
{
    public static class PolicyInjection
    {
        /// <summary>
        /// Creates a TObject with the given constructor arguments and returns it as TInterface.
        /// </summary>
        public static TInterface Create<TObject, TInterface>(params object[] args)
            where TObject : TInterface
        {
            return (TInterface)Activator.CreateInstance(typeof(TObject), args);
        }
    }

    /// <summary>
    /// Tags a member so that policies can match it by the tag's name.
    /// </summary>
    public sealed class TagAttribute : Attribute
    {
        public TagAttribute(string tag)
        {
        }
    }
}
