/*
 * Unit tests for the shared helpers: a column list looked up by name or lineage ID, a format
 * provider for binary, octal and hex, a queue that holds each key once, a list ordered by arrival
 * number, a stopwatch fed from several threads, interval statistics, and the sign and message
 * helpers. Each test builds its own instances and checks them with xUnit assertions.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using Microsoft.SqlServer.Dts.Pipeline.Wrapper;
using Microsoft.SqlServer.Dts.Runtime.Wrapper;
using Xunit;

namespace DalnoLin.SSIS.Tests
{
    public class CollectionsTests
    {
        [Fact]
        public void ColumnInformationListFindsColumnsByNameOrLineage()
        {
            ColumnCollection100 upstream = new ColumnCollection100();
            upstream.New().Name = "Key";
            Column100 name = upstream.New();
            name.Name = "Name";
            name.SetDataTypeProperties(DataType.DT_WSTR, 40, 0, 0, 0);

            ColumnInformationList list = new ColumnInformationList(upstream);
            Assert.Equal(2, list.Count);
            Assert.Equal(DataType.DT_WSTR, list["Name"].DataType);
            Assert.Equal(40, list["Name"].Length);
            // Contains and IndexOf look up by lineage ID. IndexOf gives the position in upstream
            // order, 1 for the second column, or -1 for a miss. Only the name indexer throws on a
            // miss.
            Assert.True(list.Contains(name.LineageID));
            Assert.False(list.Contains(-5));
            Assert.Equal(1, list.IndexOf(name.LineageID));
            Assert.Equal(-1, list.IndexOf(-5));
            Assert.Throws<ArgumentOutOfRangeException>(() => list["Missing"]);
        }

        [Fact]
        public void BinaryFormatterFormatsNumbersInBinaryOctalAndHex()
        {
            // This is a format provider for string.Format, not a serializer. B, O and H print an
            // integer's bytes, most significant first and separated by spaces. Other codes such as
            // F2 format as usual.
            BinaryFormatter f = new BinaryFormatter();
            Assert.Equal("00000101", string.Format(f, "{0:B}", (byte)5));
            // The short 256 is the bytes 0x01 and 0x00. O gives four octal digits for each byte,
            // so 255 prints as 0377.
            Assert.Equal("00000001 00000000", string.Format(f, "{0:B}", (short)256));
            Assert.Equal("0000 0377", string.Format(f, "{0:O}", (ushort)255));
            // H gives two lowercase hex digits for each byte, and an int prints all four of its
            // bytes.
            Assert.Equal("ff", string.Format(f, "{0:H}", (sbyte)-1));
            Assert.Equal("00 00 01 00", string.Format(f, "{0:H}", 256));
            Assert.Equal("12.50", string.Format(f, "{0:F2}", 12.5));
            Assert.Throws<ArgumentException>(() => string.Format(f, "{0:H}", 1.5));
        }

        [Fact]
        public void HashQueueHoldsEachKeyOnce()
        {
            HashQueue<string> queue = new HashQueue<string>();
            Assert.True(queue.Enqueue("a"));
            Assert.False(queue.Enqueue("a"));
            // EnqueueRange returns how many keys it added. Of b, a, c, b only the first b and c
            // are new, which gives 2.
            Assert.Equal(2, queue.EnqueueRange(new[] { "b", "a", "c", "b" }));
            Assert.Equal(3, queue.Count);
            Assert.Equal("a", queue.Dequeue());
            Assert.False(queue.Contains("a"));
            // Dequeue also removes the key from the set, so "a" can be queued again and goes to
            // the back.
            Assert.True(queue.Enqueue("a"));
            Assert.Equal(new[] { "b", "c", "a" }, new[] { queue.Dequeue(), queue.Dequeue(), queue.Dequeue() });
            Assert.Null(queue.Dequeue());
        }

        [Fact]
        public void OrderedHashListKeepsArrivalOrder()
        {
            OrderedHashList<string, int> list = new OrderedHashList<string, int>();
            list.Add("one", 1, 1);
            list.Add("two", 2, 2);
            list.Add("five", 5, 5);
            list.Add("six", 6, 6);
            list.Add("nine", 9, 9);
            // Adding a key that is already present throws. So does an arrival order that is
            // already taken: 9 belongs to "nine".
            Assert.Throws<InvalidOperationException>(() => list.Add("one", 0, 10));
            Assert.Throws<InvalidOperationException>(() => list.Add("ten", 10, 9));

            Assert.Equal(5, list["five"]);
            Assert.Equal("six", list.GetKeyAtArrivalOrder(6));
            Assert.Equal(9, list.GetValueAtArrivalOrder(9));
            Assert.Equal(2, list.GetArrivalOrderOfKey("two"));
            Assert.Equal(-1, list.GetArrivalOrderOfKey("missing"));
            // GetKeys includes both ends and returns keys in arrival order. A range that contains
            // no used order, such as 3 to 4, gives an empty result.
            Assert.Equal(new[] { "two", "five", "six" }, list.GetKeys(2, 6));
            Assert.Equal(new[] { "five", "six" }, list.GetKeys(3, 7));
            Assert.Empty(list.GetKeys(3, 4));
            Assert.Empty(list.GetKeys(10, 20));

            Assert.Equal(5, list.Remove("five"));
            Assert.False(list.ContainsKey("five"));
            Assert.Equal(new[] { "two", "six" }, list.GetKeys(2, 6));
            Assert.Equal(4, list.Count);
            Assert.Equal(new[] { 1, 2, 6, 9 }, SortedValues(list));
            Assert.Equal(6, list.Remove("six"));
            // A removed key can be added back under a new order and is then listed by that order,
            // so nine (9) comes before six (11).
            list.Add("six", 10, 10);
            Assert.Equal(10, list.Remove("six"));
            list.Add("six", 11, 11);
            Assert.Equal(new[] { "nine", "six" }, list.GetKeys(9, 11));
            list.Clear();
            Assert.Empty(list.GetKeys(0, 100));
        }

        /// <summary>
        /// The values are sorted so the check does not depend on the order Values gives them in.
        /// </summary>
        private static List<int> SortedValues(OrderedHashList<string, int> list)
        {
            List<int> values = list.Values;
            values.Sort();
            return values;
        }

        [Fact]
        public void StopwatchThreadsafeSumsTheTimeOfEachThread()
        {
            // Two threads each time about 60 ms on one instance at the same time. The lower bound
            // of 110 expects their times to be added, not merged into the roughly 60 ms of wall
            // time.
            StopwatchThreadsafe watch = new StopwatchThreadsafe();
            Thread other = new Thread(() => { watch.Start(); Thread.Sleep(60); watch.Stop(); });
            watch.Start();
            other.Start();
            Thread.Sleep(60);
            watch.Stop();
            other.Join();
            Assert.InRange(watch.Elapsed.TotalMilliseconds, 110, 5000);

            watch.Start();
            // Built from a running stopwatch, the copy is expected to hold all the time so far,
            // 110 ms or more. The source is expected to count only from then on.
            StopwatchThreadsafe interval = new StopwatchThreadsafe(watch);
            Thread.Sleep(30);
            watch.Stop();
            Assert.InRange(interval.Elapsed.TotalMilliseconds, 110, 5000);
            Assert.InRange(watch.Elapsed.TotalMilliseconds, 20, interval.Elapsed.TotalMilliseconds);
        }

        [Fact]
        public void StatisticsAreGatheredPerIntervalThenExtractedAndReset()
        {
            StatisticsStruct stats = new StatisticsStruct();
            stats.InputSourceSystemRowsReceivedAdd(5);
            stats.InputSourceSystemRowsReceivedAdd(2);
            stats.OutputNewSCD2RowsSentAdd(3);
            stats.MatchingUndeterminedAdd(1);
            stats.ThreadDelayMatchingRowsStart();
            stats.ThreadDelayReceivingInputRowsStart();
            Thread.Sleep(30);

            // ExtractAndReset returns the counts so far, so 5 plus 2 gives 7. It zeroes the
            // source's counters and starts the source's next interval where the returned one ends.
            StatisticsStruct interval = stats.ExtractAndReset();
            Assert.Equal(7, interval.InputSourceSystemRowsReceived);
            Assert.Equal(3, interval.OutputNewSCD2RowsSent);
            Assert.Equal(1, interval.MatchingUndetermined);
            Assert.True(interval.IntervalEnd >= interval.IntervalStart);
            Assert.InRange(interval.ThreadDelayMatchingRows.TotalMilliseconds, 20, 5000);
            Assert.InRange(interval.ThreadDelayReceivingInputRows.TotalMilliseconds, 20, 5000);
            Assert.Equal(0, stats.InputSourceSystemRowsReceived);
            Assert.Equal(0, stats.OutputNewSCD2RowsSent);
            Assert.Equal(stats.IntervalStart, interval.IntervalEnd, TimeSpan.FromSeconds(1));

            // Timers still running at extraction count in both places: the time up to extraction
            // goes to the returned interval, and the time after it to the source.
            Thread.Sleep(20);
            stats.ThreadDelayMatchingRowsStop();
            stats.ThreadDelayReceivingInputRowsStop();
            Assert.InRange(stats.ThreadDelayMatchingRows.TotalMilliseconds, 10, 5000);
            Assert.InRange(stats.ThreadDelayReceivingInputRows.TotalMilliseconds, 10, 5000);
        }

        [Fact]
        public void SignsAndMessageIcons()
        {
            Assert.Equal(PositiveOrNegative.Sign.Negative, PositiveOrNegative.GetSign(-3));
            Assert.Equal(PositiveOrNegative.Sign.None, PositiveOrNegative.GetSign(0));
            Assert.Equal(PositiveOrNegative.Sign.Positive, PositiveOrNegative.GetSign(4));
            // Passing true selects the exclamation icon and false the information icon, both as
            // the very same SystemIcons instances.
            Assert.Same(SystemIcons.Exclamation, new WarningOrError(true, "bad").Icon);
            Assert.Same(SystemIcons.Information, new WarningOrError(false, "odd").Icon);
        }
    }
}
