using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

using BelveNex.Constructs.v11;

namespace BelveNex.Triggers.Stock.Runtime
{
    /// <summary>
    /// The schedule triggers being worked on, by instance ID; computes their launch dates.
    /// Schedule dates are local wall-clock times; the launch dates given out are of kind Local.
    /// </summary>
    public class ScheduleInstanceChain : IDisposable
    {
        #region Variables

        private const string DATE_FORMAT = "yyyy-MM-dd HH:mm";
        private readonly Dictionary<string, ScheduleTriggerConstruct> m_Instances = new Dictionary<string, ScheduleTriggerConstruct>();

        #endregion

        #region Chain

        /// <summary>
        /// empties the chain
        /// </summary>
        public void Initialize()
        {
            m_Instances.Clear();
        }

        /// <summary>
        /// adds (or replaces) a schedule under its InstanceID
        /// </summary>
        public void AddConstruct(ScheduleTriggerConstruct theSchedule)
        {
            m_Instances[theSchedule.InstanceID] = theSchedule;
        }

        /// <summary>
        /// removes the schedule of an instance ID
        /// </summary>
        public void Remove(string InstanceID)
        {
            m_Instances.Remove(InstanceID);
        }

        /// <summary>
        /// empties the chain
        /// </summary>
        public void Dispose()
        {
            m_Instances.Clear();
        }

        #endregion

        #region Launch Dates

        /// <summary>
        /// the launch dates (DateTime, kind Local) of the schedule of InstanceID from BeginPeriod to EndPeriod
        /// (both included), leaving out the dates after the schedule's End and those inside its exclusion periods;
        /// stops early when the UTC time passes TimeOut; null when the chain has no such instance
        /// </summary>
        public ArrayList GetFutureLaunchDates(string InstanceID, DateTime BeginPeriod, DateTime EndPeriod, DateTime TimeOut)
        {
            ScheduleTriggerConstruct aSchedule;
            if (!m_Instances.TryGetValue(InstanceID, out aSchedule))
                return null;
            ArrayList aDates = new ArrayList();
            foreach (DateTime aDate in GetLaunchDates(aSchedule, ToLocal(BeginPeriod), ToLocal(EndPeriod)))
            {
                if (DateTime.UtcNow > TimeOut)
                    break;
                aDates.Add(aDate);
            }
            return aDates;
        }

        /// <summary>
        /// a description of the schedule, ending with its next launch date
        /// </summary>
        public string GetDetailsConstruct(ScheduleTriggerConstruct theSchedule)
        {
            return Describe(theSchedule);
        }

        internal static string Describe(ScheduleTriggerConstruct theSchedule)
        {
            if (String.IsNullOrWhiteSpace(theSchedule.Start))
                return "No start date is set. Next launch date: none";
            DateTime aStart = Parse(theSchedule.Start);
            string aTime = aStart.ToString("HH:mm", CultureInfo.InvariantCulture);
            StringBuilder aText = new StringBuilder();
            switch (theSchedule.ScheduleType)
            {
                case ScheduleType.Once:
                    aText.AppendFormat("Once on {0}.", Format(aStart));
                    break;
                case ScheduleType.Interval:
                    aText.AppendFormat("Every {0} minutes from {1}.", theSchedule.Interval, Format(aStart));
                    break;
                case ScheduleType.Weekly:
                    aText.AppendFormat("Every {0} at {1} from {2}.", aStart.DayOfWeek, aTime, Format(aStart));
                    break;
                case ScheduleType.MonthlyStaticDate:
                    aText.AppendFormat("On day {0} of every month at {1} from {2}.", aStart.Day, aTime, Format(aStart));
                    break;
                case ScheduleType.Holidays:
                    aText.AppendFormat("On {0} holiday dates at {1}: {2}.", theSchedule.HolidayDates.Count, aTime,
                        String.Join(", ", theSchedule.HolidayDates.OrderBy(d => d).Select(d => d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture))));
                    break;
            }
            if (!String.IsNullOrWhiteSpace(theSchedule.End))
                aText.AppendFormat(" Until {0}.", Format(Parse(theSchedule.End)));
            if (theSchedule.ExclusionSchedules.Count > 0)
                aText.AppendFormat(" Not launched in {0} exclusion period(s).", theSchedule.ExclusionSchedules.Count);
            //looked for within the next ten years, so that endless exclusions cannot hold the search
            DateTime aNow = DateTime.Now;
            List<DateTime> aNext = GetLaunchDates(theSchedule, aNow, aNow.AddYears(10)).Take(1).ToList();
            aText.AppendFormat(" Next launch date: {0}", aNext.Count > 0 ? Format(aNext[0]) : "none");
            return aText.ToString();
        }

        /// <summary>
        /// the launch dates of a schedule from From to Until (both included), in ascending order
        /// </summary>
        private static IEnumerable<DateTime> GetLaunchDates(ScheduleTriggerConstruct theSchedule, DateTime From, DateTime Until)
        {
            if (String.IsNullOrWhiteSpace(theSchedule.Start))
                yield break;
            DateTime aStart = Parse(theSchedule.Start);
            if (!String.IsNullOrWhiteSpace(theSchedule.End))
            {
                DateTime anEnd = Parse(theSchedule.End);
                if (anEnd < Until)
                    Until = anEnd;
            }
            foreach (DateTime aDate in GetOccurrences(theSchedule, aStart, From))
            {
                if (aDate > Until)
                    yield break;
                if (aDate >= From && aDate >= aStart && !IsExcluded(theSchedule, aDate))
                    yield return DateTime.SpecifyKind(aDate, DateTimeKind.Local);
            }
        }

        /// <summary>
        /// the schedule's occurrences in ascending order, beginning at or a little before From (endless for repeating schedules)
        /// </summary>
        private static IEnumerable<DateTime> GetOccurrences(ScheduleTriggerConstruct theSchedule, DateTime Start, DateTime From)
        {
            switch (theSchedule.ScheduleType)
            {
                case ScheduleType.Holidays:
                    foreach (DateTime aDay in theSchedule.HolidayDates.OrderBy(d => d))
                        yield return aDay.Date + Start.TimeOfDay;
                    yield break;
                case ScheduleType.MonthlyStaticDate:
                    //a month without the start's day (e.g. the 31st) has no launch
                    for (int k = Math.Max(0, (From.Year - Start.Year) * 12 + From.Month - Start.Month - 1); ; k++)
                    {
                        if (Start.AddMonths(k).Day == Start.Day)
                            yield return Start.AddMonths(k);
                    }
                case ScheduleType.Weekly:
                case ScheduleType.Interval:
                    TimeSpan aStep = theSchedule.ScheduleType == ScheduleType.Weekly ? TimeSpan.FromDays(7) : TimeSpan.FromMinutes(theSchedule.Interval);
                    if (aStep > TimeSpan.Zero)
                    {
                        for (long k = From > Start ? (From - Start).Ticks / aStep.Ticks : 0; ; k++)
                            yield return Start.AddTicks(aStep.Ticks * k);
                    }
                    //an interval schedule without an interval launches once
                    yield return Start;
                    yield break;
                default:
                    yield return Start;
                    yield break;
            }
        }

        private static bool IsExcluded(ScheduleTriggerConstruct theSchedule, DateTime theDate)
        {
            return theSchedule.ExclusionSchedules.Any(p => ToLocal(p.Start) <= theDate && theDate <= ToLocal(p.End));
        }

        private static DateTime ToLocal(DateTime theDate)
        {
            return theDate.Kind == DateTimeKind.Utc ? theDate.ToLocalTime() : theDate;
        }

        private static DateTime Parse(string theDate)
        {
            return DateTime.Parse(theDate, CultureInfo.InvariantCulture);
        }

        private static string Format(DateTime theDate)
        {
            return theDate.ToString(DATE_FORMAT, CultureInfo.InvariantCulture);
        }

        #endregion
    }
}
