/*
 * Keeps a linear undo/redo history of editor snapshots. New items go after the current position,
 * and Undo and Redo move that position. CurrentItem changes only on a successful Undo or Redo; it
 * starts as an empty snapshot that is not in the list.
 */
using System.Collections.Generic;



namespace tortario.common
{
    public class EditorHistory
    {
        private int historyIndex;
        private EditorHistoryItem currentItem;

        private List<EditorHistoryItem> items;


        public EditorHistoryItem CurrentItem => currentItem;


        public bool CanUndo => GetCanUndo();
        public bool CanRedo => GetCanRedo();


        public EditorHistory()
        {
            currentItem = new EditorHistoryItem("");
            historyIndex = -1;
            items = new List<EditorHistoryItem>();
        }



        private bool GetCanUndo()
        {
            // Index 0 is the oldest snapshot, so undo stops there; with a single item neither undo
            // nor redo is possible.
            return historyIndex > 0;
        }

        private bool GetCanRedo()
        {
            return historyIndex + 1 < items.Count;
        }



        public bool Undo()
        {
            bool canUndo = CanUndo;

            if (canUndo)
            {
                historyIndex--;
                currentItem = items[historyIndex];
            }

            return canUndo;
        }


        public bool Redo()
        {
            bool canRedo = CanRedo;

            if (canRedo)
            {
                historyIndex++;
                currentItem = items[historyIndex];
            }

            return canRedo;
        }



        public void AddHistoryItem(EditorHistoryItem item)
        {
            historyIndex++;

            // After undos the index lands inside the list: the new item overwrites that slot and
            // every later item is dropped. Example: with items A, B, C at index 2, two undos reach
            // index 0, and adding D gives index 1 with items A, D.
            if (historyIndex < items.Count)
            {
                items[historyIndex] = item;

                int start = historyIndex + 1;
                int range = items.Count - start;
                items.RemoveRange(start, range);
            }
            else
            {
                items.Add(item);
                historyIndex = items.Count - 1;
            }
        }

    }
}
