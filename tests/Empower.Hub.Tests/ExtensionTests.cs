/*
 * Checks three helpers by their results: publishing runs every handler before raising the
 * collected exceptions, RemoveAll removes each match with its own notification, and
 * VerifySucceeded tells success codes from failures.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Brimeto.Empower.Hub.Extensions;
using Xunit;

namespace Brimeto.Empower.Hub.Tests
{
    public class ExtensionTests
    {
        [Fact]
        public void Publish_CallsEveryHandler_ThenThrowsAllTheirExceptions()
        {
            var called = new List<int>();
            var first = new InvalidOperationException("first");
            var third = new ArgumentException("third");
            ProtectedEventHandler handler = () => { called.Add(1); throw first; };
            handler += () => called.Add(2);
            handler += () => { called.Add(3); throw third; };

            var e = Assert.Throws<ReadOnlyExceptionCollection>(() => handler.Publish());

            Assert.Equal(new[] { 1, 2, 3 }, called);
            // Only the two throwing handlers' exceptions appear, in call order; the last line
            // shows that publishing on a null handler returns without throwing.
            Assert.Equal(new Exception[] { first, third }, e.Exceptions);
            ((ProtectedEventHandler)null).Publish();
        }

        [Fact]
        public void RemoveAll_RemovesEveryMatch_IncludingNeighbours()
        {
            var collection = new ObservableCollection<int> { 2, 1, 4, 4, 3, 6 };
            int notifications = 0;
            collection.CollectionChanged += (sender, e) => notifications++;

            // The two adjacent 4s check that removing one match does not skip the item that moves
            // into its place.
            collection.RemoveAll(i => i % 2 == 0);

            Assert.Equal(new[] { 1, 3 }, collection);
            // One notification for each removed item: 2, 4, 4 and 6.
            Assert.Equal(4, notifications);
        }

        [Fact]
        public void VerifySucceeded_AcceptsZeroAndOne_AndThrowsWithTheCodeInHex()
        {
            ErrorHelper.VerifySucceeded(0);
            ErrorHelper.VerifySucceeded(1);

            Assert.Equal("Failed with HRESULT: 2", Assert.Throws<Exception>(() => ErrorHelper.VerifySucceeded(2)).Message);
            // The code is shown in upper-case hex without leading zeros, so 2 gives "2".
            Assert.Equal("Failed with HRESULT: 8007000E", Assert.Throws<Exception>(() => ErrorHelper.VerifySucceeded(0x8007000E)).Message);
        }
    }
}
