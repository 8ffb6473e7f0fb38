using QuameRio;
using Zalsabex.Client.Models;
using Zendazo.Runtime;
using Xunit;

namespace Zalsabex.Tests.Client
{
    public class QueueDisplayRowBindingTests
    {
        /// <summary>
        /// A queue script takes a row from the queue's list of display rows and reads where it
        /// stands in the queue, through the generated adapters the runtime finds by the row's type.
        /// </summary>
        [Fact]
        public void QueueScript_ReadsARowsPlaceInTheQueue()
        {
            var binding = new Binding(null, typeof(QueueDisplayRow).Assembly);
            var rows = new ListDataSource<QueueDisplayRow> { new('Z', 0, 0, false), new('S', 4, 2, true) };

            var row = binding.GetSubscript(binding.MakeDynamic(rows), Value.Make(1));

            Assert.Equal('S', binding.GetMember(row, "qi_type", true).GetNumber());
            Assert.Equal(4, binding.GetMember(row, "real_index", true).GetNumber());
            Assert.Equal(2, binding.GetMember(row, "skipped_count", true).GetNumber());
            Assert.True(binding.GetMember(row, "expanded", true).GetBoolean());
        }
    }
}
