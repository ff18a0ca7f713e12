using System;

using BelveNex.Constructs.v11;

namespace BelveNex.Triggers
{
    /// <summary>
    /// Binds a trigger construct to the trigger kind that describes it
    /// </summary>
    public interface IBinder
    {
        /// <summary>the bound trigger construct</summary>
        TriggerConstruct Construct { get; }
    }

    /// <summary>
    /// A kind of trigger: knows its binder type and describes a bound trigger
    /// </summary>
    public abstract class Trigger
    {
        /// <summary>the trigger type of the constructs this kind describes</summary>
        public abstract TriggerType TriggerType { get; }

        /// <summary>the binder type of this kind</summary>
        public abstract Type BinderType { get; }

        /// <summary>binds a construct of this kind</summary>
        public abstract IBinder CreateBinder(TriggerConstruct theConstruct);

        /// <summary>a readable description of the bound trigger</summary>
        public abstract string GetDetails(IBinder theBinder);
    }
}
