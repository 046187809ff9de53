// Stand-in for the host's infrastructure (Rendario.Applications.SAL.Infrastructure), which no
// registry serves: the session and configuration that the host hands in, the function-group base,
// and the object-model objects of the instrument's object-model server. No server is here: an
// object keeps only its name, and an action that it starts does nothing.
using System;

namespace Rendario.Applications.SAL.Infrastructure
{
    /// <summary>
    /// The host's session on the object-model server; nothing reads it.
    /// </summary>
    public interface ISessionInformation
    {
    }

    public interface ISALConfiguration
    {
        PositioningSettings PositioningSettings { get; }
    }

    /// <summary>
    /// The configuration that the host builds for its function groups.
    /// </summary>
    public class SALConfiguration : ISALConfiguration
    {
        public PositioningSettings PositioningSettings { get; set; }
    }

    public interface IIsAvailable
    {
        bool IsAvailable { get; }
    }

    public class FunctionGroup
    {
        protected FunctionGroup(ISALConfiguration configuration, ISessionInformation sessionInfo)
        {
        }
    }

    public class ObjectModelObject
    {
        public ObjectModelObject(ISessionInformation sessionInfo, string objectName)
        {
            ObjectName = objectName;
        }

        public string ObjectName { get; private set; }
    }

    public class ObjectModelAction : ObjectModelObject
    {
        public ObjectModelAction(ISessionInformation sessionInfo, string objectName)
            : base(sessionInfo, objectName)
        {
        }

        /// <summary>
        /// Would ask the server to run the action; with no server, nothing runs.
        /// </summary>
        public void Start()
        {
        }
    }

    public class ObjectModelParameterBoolean : ObjectModelObject
    {
        public ObjectModelParameterBoolean(ISessionInformation sessionInfo, string objectName)
            : base(sessionInfo, objectName)
        {
        }
    }

    public class SALException : Exception
    {
        public SALException(string message)
            : base(message)
        {
        }

        public SALException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    public class SALPositioningException : SALException
    {
        public SALPositioningException(string message)
            : base(message)
        {
        }

        public SALPositioningException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Marks a member of the SAL interface.
    /// </summary>
    public sealed class SalInterfaceMethodAttribute : Attribute
    {
    }
}
