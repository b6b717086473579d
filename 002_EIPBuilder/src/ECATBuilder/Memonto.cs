/*
 * Keeps a bounded undo/redo history in two stacks of five snapshots each. The top of the undo
 * stack is the current state, so Undo moves that top onto the redo stack and returns the entry
 * below it, while Redo moves the redo top back. Push records a new state and empties the redo
 * stack. Each change except Pop reports through ChangedNofity whether undo and redo are now
 * possible.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace ECATBuilder
{
    public class MemotoEventArgs : EventArgs
    {
        public bool IsUndoEnable { get; set; }

        public bool IsRedoEnable { get; set; }
    }

    public class Memonto<T> where T : class,new()
    {
        /// <summary>
        /// The undo stack also holds the current state on top, so five entries allow at most four
        /// undo steps.
        /// </summary>
        private const int MaxStackSize = 5;

        public Action<EventArgs> ChangedNofity { get; set; }

        private LimitedSizeStack<T> UndoStack { get; set; }

        private LimitedSizeStack<T> RedoStack { get; set; }

        public Memonto()
        {
            this.ChangedNofity = null;
            this.UndoStack = new LimitedSizeStack<T>(MaxStackSize);
            this.RedoStack = new LimitedSizeStack<T>(MaxStackSize);
            this.StackChangeNotify();
        }

        /// <summary>
        /// 1. 每修改任何東西就新增一個狀態
        /// 2. 推入新狀態時清除Redo Stack
        /// </summary>
        /// <param name="data"></param>
        public void Push(T data)
        {
            this.UndoStack.Push(data);
            this.RedoStack.Clear();
            this.StackChangeNotify();
        }
        
        /// <summary>
        /// Example: after pushing A, B, C the undo stack is C, B, A, and Undo moves C to redo and
        /// returns B. With fewer than two entries it returns null and sends no notification.
        /// </summary>
        public T Undo()
        {
            T result = default(T);

            if (this.IsUndoEnable())
            {
                //將目前的UND狀態移至Redo
                this.RedoStack.Push(this.UndoStack.Pop());

                //拿取上一個狀態
                result = this.UndoStack.Peek();

                //通知改變
                this.StackChangeNotify();
            }

            return result;
        }

        /// <summary>
        /// Calls the stack's own Push rather than this.Push, so the remaining redo entries survive;
        /// after the example above, Redo returns C. Returns null when the redo stack is empty.
        /// </summary>
        public T Redo()
        {
            T result = default(T);

            if (this.IsRedoEnable())
            {
                //拿取目前Redo Stack的狀態
                result = this.RedoStack.Pop();

                //套用至畫面並移到Undo
                this.UndoStack.Push(result);

                //通知改變
                this.StackChangeNotify();
            }
            return result;
        }
        public T Peek()
        {
            T result = default(T);

            if (this.UndoStack.Any())
            {
                result = this.UndoStack.Peek();
            }
            return result;
        }

        /// <summary>
        /// Removes the top without clearing redo and without notifying, so listeners keep the old
        /// enable flags until the next change.
        /// </summary>
        public T Pop()
        {
            T result = default(T);

            if (this.UndoStack.Any())
            {
                result = this.UndoStack.Pop();
            }
            return result;
        }
        public bool IsUndoStackEmpty()
        {
            if (this.UndoStack.Any())
            {
                return false;
            }
            return true;
        }
        public bool IsRedoStackEmpty()
        {
            if (this.RedoStack.Any())
            {
                return false;
            }

            return true;
        }

        public void Clear()
        {
            this.UndoStack.Clear();
            this.RedoStack.Clear();

            this.StackChangeNotify();
        }

        #region 通知事件

        private void StackChangeNotify()
        {
            //通知undo,redo開關
            if (this.ChangedNofity != null)
            {
                MemotoEventArgs e = new MemotoEventArgs();
                e.IsUndoEnable = this.IsUndoEnable();
                e.IsRedoEnable = this.IsRedoEnable();

                this.ChangedNofity(e);
            }
        }

        private bool IsUndoEnable()
        {
            // Undo must leave one entry behind to return as the new current state.
            if (this.UndoStack.Count >= 2)
            {
                return true;
            }

            return false;
        }

        private bool IsRedoEnable()
        {
            if (this.RedoStack.Count > 0)
            {
                return true;
            }

            return false;
        }

        #endregion
    }
}
