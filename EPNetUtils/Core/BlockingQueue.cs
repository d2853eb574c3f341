using System.Collections.Concurrent;

namespace EPNetUtils.Core
{
    /// <summary>
    /// Producer/consumer queue: TryDequeue blocks until an item arrives and returns false only
    /// once the queue is closed and drained.
    /// </summary>
    public class BlockingQueue<T>
    {
        private readonly BlockingCollection<T> _items;

        public BlockingQueue(int capacity)
        {
            _items = new BlockingCollection<T>(new ConcurrentQueue<T>(), capacity);
        }

        public void Enqueue(T item)
        {
            _items.Add(item);
        }

        public bool TryDequeue(out T item)
        {
            return _items.TryTake(out item, System.Threading.Timeout.Infinite);
        }

        public void Close()
        {
            _items.CompleteAdding();
        }
    }
}
