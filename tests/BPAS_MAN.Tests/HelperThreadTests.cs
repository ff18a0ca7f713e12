/*
 * Exercises two background helpers without a database: the thread that trims the output-window
 * queue by age, and the schedule chain that works out future launch times. The trim thread is
 * given the test's own list, started, polled and stopped. The chain is initialized, given one
 * schedule construct and then asked for launch dates by that construct's ID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Xunit;

using BelveNex.BPAServer.Management;
using BelveNex.Constructs.v11;
using BelveNex.Messages.WCF;
using BelveNex.Triggers.Stock.Runtime;

namespace BPAS_MAN.Tests
{
    public class HelperThreadTests
    {
        [Fact]
        public void TrimMessageQueueThreadDropsMessagesOlderThanAMinute()
        {
            // Backdated two minutes so it is past the one-minute limit; the other message keeps
            // its default Timestamp and is expected to stay.
            MessageBase anOld = new CloseSessionRequestMessage { Timestamp = DateTime.UtcNow.AddMinutes(-2) };
            MessageBase aNew = new CloseSessionRequestMessage();
            List<KeyValuePair<UInt32, MessageBase>> aQueue = new List<KeyValuePair<UInt32, MessageBase>>
            {
                new KeyValuePair<UInt32, MessageBase>(0, anOld), new KeyValuePair<UInt32, MessageBase>(1, aNew)
            };
            TrimMessageQueueThread aThread = new TrimMessageQueueThread();
            aThread.OutputWindowMessages = aQueue;

            aThread.Start();
            // The thread trims on its own, so the test polls the count for up to ten seconds,
            // reading it under the queue's lock.
            SpinWait.SpinUntil(() => { lock (aQueue) { return aQueue.Count == 1; } }, 10000);
            aThread.Stop();

            Assert.Equal(aNew, Assert.Single(aQueue).Value);
        }

        [Fact]
        public void AScheduleLaunchesOnItsIntervalOutsideItsExclusionsAndUntilItsEnd()
        {
            ScheduleTriggerConstruct aSchedule = new ScheduleTriggerConstruct
            {
                ID = "S1", InstanceID = "S1", ScheduleType = ScheduleType.Interval, Interval = 60,
                Start = "2030-01-01 08:00:00", End = "2030-01-01 14:00:00"
            };
            aSchedule.ExclusionSchedules.Add(new ExclusionPeriod { Start = new DateTime(2030, 1, 1, 9, 30, 0), End = new DateTime(2030, 1, 1, 11, 30, 0) });
            ScheduleInstanceChain aChain = new ScheduleInstanceChain();
            aChain.Initialize();
            aChain.AddConstruct(aSchedule);

            // Dates are asked from 08:30, so the schedule's 08:00 start is already past and not
            // returned.
            ArrayList aDates = aChain.GetFutureLaunchDates("S1", new DateTime(2030, 1, 1, 8, 30, 0), new DateTime(2030, 1, 2), DateTime.UtcNow.AddMinutes(1));

            // With an interval of 60 from 08:00, 09:00 comes before the exclusion, 10:00 and 11:00
            // fall inside 09:30 to 11:30, and 14:00 equals End, so the end is inclusive.
            Assert.Equal(new[] { 9, 12, 13, 14 }, aDates.Cast<DateTime>().Select(d => d.Hour));
            // An ID the chain was never given yields null rather than an empty list.
            Assert.Null(aChain.GetFutureLaunchDates("unknown", DateTime.Now, DateTime.Now.AddDays(1), DateTime.UtcNow.AddMinutes(1)));
        }
    }
}
