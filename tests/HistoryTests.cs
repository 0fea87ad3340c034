using System;
using System.Linq;
using ElraTec.Model;
using ElraTec.Util;
using Xunit;

namespace ElraTec.Tests
{
    /// <summary>
    /// The pages' history store, LiteData: insert, get, update, delete and clear.
    /// </summary>
    public class HistoryTests
    {
        [Fact]
        public void KeepsRecordsWithTheirStateUntilCleared()
        {
            LiteData.DeleteAll<S2T>();
            var first = new S2T { InFileName = "a.wav", TotalTime = TimeSpan.FromSeconds(1.5), State = State.转换成功, Pv = 100, OutText = "一" };
            var second = new S2T { InFileName = "b.wav", State = State.转换成功, OutText = "二" };
            LiteData.Insert(first);
            LiteData.Insert(second);
            Assert.True(second.Id > first.Id);

            var stored = LiteData.Get<S2T>(first.Id);
            Assert.Equal(TimeSpan.FromSeconds(1.5), stored.TotalTime);
            Assert.Equal(State.转换成功, stored.State);
            stored.OutText = "改";
            LiteData.Update(stored);
            Assert.Equal("改", LiteData.Get<S2T>(first.Id).OutText);

            LiteData.Delete<S2T>(second.Id);
            Assert.Equal(new[] { first.Id }, LiteData.Gets<S2T>().Select(o => o.Id));
            LiteData.DeleteAll<S2T>();
            Assert.Empty(LiteData.Gets<S2T>());
        }
    }
}
