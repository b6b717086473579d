/*
 * A fixed-capacity stack on a linked list: the head is the top, and a push past the limit drops
 * the oldest item from the tail.
 */
using System.Collections.Generic;

namespace ECATBuilder
{
    public class LimitedSizeStack<T> : LinkedList<T>
    {
        private readonly int _maxSize;

        public LimitedSizeStack(int maxSize) : base()
        {
            this._maxSize = maxSize;
        }

        public void Push(T item)
        {
            // 注意，從頭部插入
            this.AddFirst(item);

            // 移除過多的節點（從底部移除）
            if (this.Count > this._maxSize)
            {
                this.RemoveLast();
            }
        }

        /// <summary>
        /// Pop and Peek need a non-empty list, because on an empty one First is null.
        /// </summary>
        public T Pop()
        {
            T result = this.First.Value;
            this.RemoveFirst();
            return result;
        }

        public T Peek()
        {
            return this.First.Value;
        }        
    }
}
