/*
 * Keeps undo and redo stacks of UndoRedoData commands. Undo pops the newest entry, runs its
 * UndoAction and pushes it onto redo; Redo does the reverse. StartUndoGroup and StopUndoGroup,
 * active only while recording, wrap the steps added in between into one UndoRedoDataSet on top of
 * the undo stack, so a single Undo reverses them all. A new top-level entry clears the redo stack,
 * and the step limit drops the oldest entries.
 */
using System.Collections.Generic;

namespace EIPBuilder
{
    internal abstract class UndoRedoData
    {
        ~UndoRedoData() { }

        public abstract void UndoAction();
        public abstract void RedoAction();
    }

    /// <summary>
    /// Group of steps recorded as one undo entry; members are redone in the order they were added
    /// and undone in reverse order.
    /// </summary>
    internal class UndoRedoDataSet : UndoRedoData
    {
        public UndoRedoDataSet()
        {
        }
        /// <summary>
        /// Public so that StopUndoGroup can tell whether a group is still empty.
        /// </summary>
        public List<UndoRedoData> m_UndoList = new List<UndoRedoData>();
        public override void UndoAction()
        {
            for (int i = m_UndoList.Count - 1; i >= 0; i--)
            {
                m_UndoList[i].UndoAction();
            }
        }

        public override void RedoAction()
        {
            foreach (var data in m_UndoList)
            {
                data.RedoAction();
            }
        }

        public void AddUndoData(UndoRedoData undodata)
        {
            m_UndoList.Add(undodata);
        }
    }

    internal class UndoRedoList
    {
        /// <summary>
        /// Nesting depth of open groups; zero means steps go straight onto the undo stack.
        /// </summary>
        int m_nGroupLevel;
        /// <summary>
        /// True while an entry's action runs, so group calls made by the action itself are ignored.
        /// </summary>
        bool m_bUndoing;
        /// <summary>
        /// Gates only the group calls and IsAllowedToAddUndo; AddUndo itself does not check it.
        /// </summary>
        bool m_bRecording;

        uint m_nUndoStepLimit;

        List<UndoRedoData> m_UndoList = new List<UndoRedoData>();
        List<UndoRedoData> m_RedoList = new List<UndoRedoData>();

        public UndoRedoList()
        {
            m_nGroupLevel = 0;
            m_bUndoing = false;
            m_bRecording = false;
            // Default cap, large enough that trimming rarely happens.
            m_nUndoStepLimit = 999999;
        }

        /// <summary>
        /// Closes any open group, then empties both stacks.
        /// </summary>
        ~UndoRedoList()
        {
            ClearUndo();
            ClearRedo();
        }

        //檢查undo list是否為空
        public bool IsUndoEmpty()
        {
            if (m_UndoList.Count == 0)
                return true;

            return false;
        }

        //檢查redo list是否為空
        public bool IsRedoEmpty()
        {
            if (m_RedoList.Count == 0)
                return true;

            return false;
        }

        //新增undo
        public void AddUndo(UndoRedoData pUndo)
        {
            // Null entries are ignored.
            if (pUndo != null)
            {
                //新增undo到list中
                if (m_nGroupLevel != 0)   //in undo group, combine into one undo
                {
                    ((UndoRedoDataSet)m_UndoList[m_UndoList.Count - 1]).AddUndoData(pUndo);
                }
                else
                {
                    // A top-level entry goes on the stack, the oldest entry is dropped if the
                    // limit is passed, and the redo history is cleared.
                    m_UndoList.Add(pUndo);

                    if (m_UndoList.Count > m_nUndoStepLimit)
                    {
                        m_UndoList.RemoveAt(0);
                    }
                    ClearRedo();
                }
            }
        }

        //實現undo
        public void Undo()
        {
            // Any open groups are closed first, so a half-built group becomes a normal entry
            // before the pop.
            StopUndoGroup(true);
            //比較是否為空
            if (m_UndoList.Count == 0)
                return;

            UndoRedoData pUndo = m_UndoList[m_UndoList.Count - 1];
            m_UndoList.RemoveAt(m_UndoList.Count - 1);

            m_bUndoing = true;
            pUndo.UndoAction(); //如果是group 則在group內遍歷
            m_bUndoing = false;

            // The undone entry becomes the next Redo; the step limit is not applied here.
            m_RedoList.Add(pUndo);
        }

        //實現redo
        public void Redo()
        {
            StopUndoGroup(true);
            //比較是否為空
            if (m_RedoList.Count == 0)
                return;

            UndoRedoData pRedo = m_RedoList[m_RedoList.Count - 1];
            m_RedoList.RemoveAt(m_RedoList.Count - 1);

            // The flag also covers redo, so group calls made by RedoAction are ignored.
            m_bUndoing = true;
            pRedo.RedoAction();
            m_bUndoing = false;

            // Redo does not clear the redo stack, so further Redo calls keep going back through
            // it.
            m_UndoList.Add(pRedo);
        }

        //清除undo堆疊
        public void ClearUndo()
        {
            // An open group is closed before clearing, so later AddUndo calls do not cast a
            // missing set.
            StopUndoGroup(true);
            m_UndoList.Clear();
        }

        //清除redo堆疊
        public void ClearRedo()
        {
            m_RedoList.Clear();
        }

        //開始一個undo群
        public void StartUndoGroup()
        {
            //如果正在undo或不紀錄則退出
            if ((!m_bRecording) || m_bUndoing)
                return;

            //是本level第一次start undo group
            if (m_nGroupLevel == 0)
            {
                // Only the outermost start pushes a set; nested starts just deepen the level, e.g.
                // Start, Start, Add a, Add b, Stop, Stop leaves one entry holding a and b.
                UndoRedoData pGroup = new UndoRedoDataSet();
                m_UndoList.Add(pGroup);
            }
            m_nGroupLevel++;
        }

        //結束一個undo group, 如果allLevel = true,結束所有層級
        public void StopUndoGroup(bool allLevel = false)
        {
            //如果正在undo或不紀錄則退出
            if ((!m_bRecording) || m_bUndoing || m_nGroupLevel == 0)
                return;

            // One stop closes one level; allLevel closes every open level at once.
            m_nGroupLevel--;

            if (allLevel)
            {
                m_nGroupLevel = 0;
            }

            //如果是最高層
            if (m_nGroupLevel == 0 && m_UndoList.Count != 0)
            {
                //如果此group無任何undo data
                if (((UndoRedoDataSet)m_UndoList[m_UndoList.Count - 1]).m_UndoList.Count == 0)
                {
                    //刪除此undo data
                    m_UndoList.RemoveAt(m_UndoList.Count - 1);
                }
                else
                {
                    // A closed group that holds steps is counted against the limit and clears
                    // redo, just like a single AddUndo.
                    if (m_UndoList.Count > m_nUndoStepLimit)
                    {
                        m_UndoList.RemoveAt(0);
                    }
                    ClearRedo();
                }
            }
        }

        //檢查redo堆疊目前剩餘數量
        public int GetRedoSize()
        {
            return m_RedoList.Count;
        }

        //檢查undo堆疊目前剩餘數量
        public int GetUndoSize()
        {
            return m_UndoList.Count;
        }

        //是否在undo group中
        public bool IsUndoGrouping()
        {
            if (m_nGroupLevel == 0)
                return false;
            return true;
        }

        //開始記錄所有指令
        public void StartRecording()
        {
            m_bRecording = true;
        }

        //停止記錄所有指令
        public void StopRecording()
        {
            m_bRecording = false;
        }

        //是否在undo中
        public bool IsUndoing()
        {
            return m_bUndoing;
        }

        //檢查是否可以執行undo/redo block動作
        public bool IsAllowedToAddUndo()
        {
            return (m_bRecording && !m_bUndoing);
        }

        //設定堆疊最大數量
        public void SetUndoStepLimit(uint limit)
        {
            m_nUndoStepLimit = limit;
        }
    }
}
