using System.Collections.Generic;
using IXBERO;
using IXBERO.Core.Utilities;
using MELROREN.ExtensionMethods;
using MELROREN.Utilities;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class UtilitiesTests
    {
        private class Row
        {
            public int Id;
        }

        private class CountingTimedUpdate : TimedUpdate
        {
            public int Calls;

            protected override void OnTimedUpdate()
            {
                Calls++;
            }
        }

        [Fact]
        public void ListHelpersFoldFilterAndExcludeInOrderAndPoolReusesItsItems()
        {
            // Fold passes the element first and the accumulator second (reward totals, card grouping).
            var letters = new List<string> { "a", "b", "c" };
            Assert.Equal("abc", letters.Fold("", (x, acc) => acc + x));
            var numbers = new List<int> { 1, 2, 3, 4, 5 };
            Assert.Equal(6, numbers.FoldIf(0, (x, sum) => sum + x, x => x % 2 == 0));
            Assert.Equal(7, numbers.FoldIf(7, (x, sum) => sum + x, x => x > 5));
            Assert.Equal(new List<string> { "n1", "n3", "n5" }, numbers.MapIf(x => "n" + x, x => x % 2 == 1));

            // Except and Where give new lists in source order; the sources stay as they were.
            List<int> rest = numbers.Except(new[] { 4, 1 });
            Assert.Equal(new List<int> { 2, 3, 5 }, rest);
            rest.Remove(2);
            IList<int> source = numbers;
            List<int> big = source.Where(x => x > 2);
            big.Clear();
            Assert.Equal(new List<int> { 1, 2, 3, 4, 5 }, numbers);

            // The union lists an element present in both collections once.
            Assert.Equal(new List<int> { 1, 2, 3 }, Collections.Union(new List<int> { 1, 2 }, new List<int> { 2, 3 }));

            // The pool hands back returned items, in creation order, before creating new ones.
            int created = 0;
            var pool = new Pool<Row>(() => new Row { Id = created++ });
            Row first = pool.Take();
            Row second = pool.Take();
            pool.ReturnAll();
            Assert.Same(first, pool.Take());
            Assert.Equal(new[] { second }, pool.Available);
            Assert.Null(pool.Find(r => r == second));
            Assert.Same(first, pool.Find(r => r.Id == 0));
            var returned = new List<Row>();
            pool.ReturnAll(returned.Add);
            Assert.Equal(new[] { first }, returned);
            Assert.Same(first, pool.Take());
            Assert.Same(second, pool.Take());
            Assert.Equal(2, pool.Take().Id);
            Assert.Equal(3, created);
            Assert.Equal(new[] { first, second }, new List<Row>(pool).GetRange(0, 2));
        }

        [Fact]
        public void TimedUpdateTicksOnItsFirstFrameThenOncePerSecondOfUnscaledTime()
        {
            EngineLoop.Reset();
            var ticker = new GameObject("Ticker").AddComponent<CountingTimedUpdate>();

            EngineLoop.Frame();
            Assert.Equal(1, ticker.Calls);
            EngineLoop.RunSeconds(0.5f);
            Assert.Equal(1, ticker.Calls);
            EngineLoop.RunSeconds(1f);
            Assert.Equal(2, ticker.Calls);

            // A paused game (timeScale 0) keeps ticking: the period is wall-clock time.
            Time.timeScale = 0f;
            EngineLoop.RunSeconds(1.7f);
            Assert.Equal(4, ticker.Calls);
        }
    }
}
