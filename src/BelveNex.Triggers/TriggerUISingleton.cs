using System;
using System.Collections.Generic;
using System.Linq;

using BelveNex.Constructs.v11;
using BelveNex.Triggers.Stock.Runtime;

namespace BelveNex.Triggers.Stock.UI
{
    /// <summary>
    /// The stock trigger kinds, for describing triggers
    /// </summary>
    public sealed class TriggerUISingleton
    {
        private static readonly TriggerUISingleton m_Instance = new TriggerUISingleton();
        private readonly List<Trigger> m_Triggers = new List<Trigger> { new ScheduleTrigger() };

        private TriggerUISingleton()
        {
        }

        /// <summary>the one instance</summary>
        public static TriggerUISingleton Instance
        {
            get { return m_Instance; }
        }

        /// <summary>
        /// binds a trigger construct to its kind; ArgumentException when no stock kind describes it
        /// </summary>
        public IBinder CreateAndInitializeBinder(TriggerConstruct theConstruct)
        {
            Trigger aTrigger = m_Triggers.FirstOrDefault(t => t.TriggerType == theConstruct.TriggerType);
            if (aTrigger == null)
                throw new ArgumentException(String.Format("No trigger kind describes trigger type {0}.", theConstruct.TriggerType));
            return aTrigger.CreateBinder(theConstruct);
        }

        /// <summary>
        /// the trigger kind whose binders are of BinderType; null when there is none
        /// </summary>
        public Trigger GetTriggerFromBinderType(Type BinderType)
        {
            return m_Triggers.FirstOrDefault(t => t.BinderType == BinderType);
        }
    }

    /// <summary>
    /// Binds a schedule trigger construct
    /// </summary>
    public class ScheduleBinder : IBinder
    {
        /// <summary>binds theSchedule</summary>
        public ScheduleBinder(ScheduleTriggerConstruct theSchedule)
        {
            Construct = theSchedule;
        }

        /// <summary>the bound schedule</summary>
        public TriggerConstruct Construct { get; private set; }
    }

    /// <summary>
    /// The schedule trigger kind
    /// </summary>
    public class ScheduleTrigger : Trigger
    {
        /// <summary>TriggerType.Schedule</summary>
        public override TriggerType TriggerType
        {
            get { return TriggerType.Schedule; }
        }

        /// <summary>ScheduleBinder</summary>
        public override Type BinderType
        {
            get { return typeof(ScheduleBinder); }
        }

        /// <summary>binds a ScheduleTriggerConstruct; ArgumentException for a construct without its schedule</summary>
        public override IBinder CreateBinder(TriggerConstruct theConstruct)
        {
            ScheduleTriggerConstruct aSchedule = theConstruct as ScheduleTriggerConstruct;
            if (aSchedule == null)
                throw new ArgumentException(String.Format("Trigger {0} carries no schedule.", theConstruct.ID));
            return new ScheduleBinder(aSchedule);
        }

        /// <summary>the schedule's description with its next launch date</summary>
        public override string GetDetails(IBinder theBinder)
        {
            return ScheduleInstanceChain.Describe((ScheduleTriggerConstruct)theBinder.Construct);
        }
    }
}
