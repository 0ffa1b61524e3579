/*
 * Keeps a bounded stack of undo entries for editor actions. Add and Remove entries carry a data
 * string supplied by the caller, while Update entries carry copies of earlier property values. For
 * updates, the class keeps a snapshot of the last control's property items; each later call for
 * that control compares the new items with it, records the old values that changed and then
 * replaces the snapshot. Only the newest MAX_REDO_LIST entries are kept, and Pop and Peek return
 * null on an empty stack.
 */
using PriroNex.BaseClass;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace PriroNex
{
    public class Undo
    {
        /// <summary>
        /// Cap on stored entries; Append discards the oldest ones beyond this count.
        /// </summary>
        const int MAX_REDO_LIST = 20;

        Stack<UndoItem> stack = new Stack<UndoItem>();

        /// <summary>
        /// lastSVUserControl and lastItems form the diff baseline; lastItems holds copies, not the
        /// grid's live items, so later edits in the grid do not change it.
        /// </summary>
        private SVUserControl lastSVUserControl;
        private List<SVPropertyGrid.PropertyItemGeneric> lastItems;

        /// <summary>
        /// The first call for a control, or the first after a different control was passed, only
        /// stores copies of the items as the baseline and records nothing; only a later call with
        /// the same control can produce an Update entry.
        /// </summary>
        public void AddItemWithProperties(SVUserControl svUserControl, List<SVPropertyGrid.PropertyItemGeneric> items)
        {
            if (lastSVUserControl == null || lastSVUserControl != svUserControl)
            {
                lastSVUserControl = svUserControl;
                List<SVPropertyGrid.PropertyItemGeneric> copyItems = new List<SVPropertyGrid.PropertyItemGeneric>();
                foreach (SVPropertyGrid.PropertyItemGeneric item in items)
                {
                    CopyItem(item, copyItems);
                }
                lastItems = copyItems;
                return;
            }

            List<SVPropertyGrid.PropertyItemGeneric> updatedItems = new List<SVPropertyGrid.PropertyItemGeneric>();
            // Loop over existent items
            {
                // Copy items
                List<SVPropertyGrid.PropertyItemGeneric> copyItems = new List<SVPropertyGrid.PropertyItemGeneric>();
                
                // Loop over the new items
                foreach (SVPropertyGrid.PropertyItemGeneric item in items)
                {
                    // Find same item in the last ones
                    foreach (SVPropertyGrid.PropertyItemGeneric lastItem in lastItems)
                    {
                        // Items pair up by equal Tag and identical runtime type, and an item with
                        // no partner is never recorded. The entry stores lastItem, so it holds the
                        // value from before the change: a Double going from 10 to 12 records the
                        // copy that holds 10.
                        if (lastItem.Tag == item.Tag && lastItem.GetType() == item.GetType())
                        {
                            if (item is SVPropertyGrid.PropertyItemDropDownList)
                            {
                                if ((item as SVPropertyGrid.PropertyItemDropDownList).Value != (lastItem as SVPropertyGrid.PropertyItemString).Value)
                                    updatedItems.Add(lastItem);
                            }
                            else if (item is SVPropertyGrid.PropertyItemInt32)
                            {
                                if ((item as SVPropertyGrid.PropertyItemInt32).Value != (lastItem as SVPropertyGrid.PropertyItemInt32).Value)
                                    updatedItems.Add(lastItem);
                            }
                            else if (item is SVPropertyGrid.PropertyItemBoolean)
                            {
                                if ((item as SVPropertyGrid.PropertyItemBoolean).Value != (lastItem as SVPropertyGrid.PropertyItemBoolean).Value)
                                    updatedItems.Add(lastItem);
                            }
                            else if (item is SVPropertyGrid.PropertyItemColor)
                            {
                                if ((item as SVPropertyGrid.PropertyItemColor).Value != (lastItem as SVPropertyGrid.PropertyItemColor).Value)
                                    updatedItems.Add(lastItem);
                            }
                            else if (item is SVPropertyGrid.PropertyItemImage)
                            {
                                if ((item as SVPropertyGrid.PropertyItemImage).FileName != (lastItem as SVPropertyGrid.PropertyItemImage).FileName)
                                    updatedItems.Add(lastItem);
                            }
                            else if (item is SVPropertyGrid.PropertyItemDouble)
                            {
                                if ((item as SVPropertyGrid.PropertyItemDouble).Value != (lastItem as SVPropertyGrid.PropertyItemDouble).Value)
                                    updatedItems.Add(lastItem);
                            }
                            else if (item is SVPropertyGrid.PropertyItemFile)
                            {
                                if ((item as SVPropertyGrid.PropertyItemFile).Value != (lastItem as SVPropertyGrid.PropertyItemFile).Value)
                                    updatedItems.Add(lastItem);
                            }
                            else if (item is SVPropertyGrid.PropertyItemDirectory)
                            {
                                if ((item as SVPropertyGrid.PropertyItemDirectory).Value != (lastItem as SVPropertyGrid.PropertyItemDirectory).Value)
                                    updatedItems.Add(lastItem);
                            }
                            else if (item is SVPropertyGrid.PropertyItemString)
                            {
                                if ((item as SVPropertyGrid.PropertyItemString).Value != (lastItem as SVPropertyGrid.PropertyItemString).Value)
                                    updatedItems.Add(lastItem);
                            }
                        }
                    }
                    // Every incoming item is copied into the new snapshot, changed or not, so the
                    // next call compares against the current values.
                    CopyItem(item, copyItems);
                }
                lastItems = copyItems;

                // A call with no changed value pushes nothing, though the snapshot was still
                // refreshed above.
                if (updatedItems.Count > 0)
                {
                    UndoItem undoItem = new UndoItem();
                    undoItem.Operation = UndoOperation.Update;
                    undoItem.ControlName = svUserControl.Name;
                    undoItem.ControlTitle = svUserControl.Title;
                    undoItem.Items = updatedItems;
                    Append(undoItem);
                }
            }
        }

        /// <summary>
        /// The control is optional; without it, ControlName and ControlTitle keep their empty
        /// defaults.
        /// </summary>
        public void AddItemRemove(string data, SVUserControl svUserControl = null)
        {
            UndoItem undoItem = new UndoItem();
            undoItem.Operation = UndoOperation.Remove;
            undoItem.Data = data;
            if (svUserControl != null)
            {
                undoItem.ControlName = svUserControl.Name;
                undoItem.ControlTitle = svUserControl.Title;
            }
            Append(undoItem);
        }

        /// <summary>
        /// Add entries set only the title; ControlName keeps its empty default.
        /// </summary>
        public void AddItemAdd(string data, string controlTitle = "")
        {
            UndoItem undoItem = new UndoItem();
            undoItem.Operation = UndoOperation.Add;
            undoItem.Data = data;
            undoItem.ControlTitle = controlTitle;
            Append(undoItem);
        }

        /// <summary>
        /// A Stack enumerates from top to bottom, so Take keeps the newest MAX_REDO_LIST entries,
        /// and Reverse feeds them oldest first into the new stack so the newest is on top again.
        /// Pushing a 21st entry keeps entries 2 to 21, with 21 on top, and drops entry 1.
        /// </summary>
        private void Append(UndoItem undoItem)
        {
            stack.Push(undoItem);
            if (stack.Count > MAX_REDO_LIST)
                stack = new Stack<UndoItem>(stack.Take(MAX_REDO_LIST).Reverse());
        }

        public bool IsEmpty()
        {
            return stack.Count == 0;
        }
        /// <summary>
        /// Pop removes the newest entry and Peek only reads it; both return null instead of
        /// throwing when the stack is empty.
        /// </summary>
        public UndoItem Pop()
        {
            if (stack.Count > 0)
                return stack.Pop();
            return null;
        }
        public UndoItem Peek()
        {
            if (stack.Count > 0)
                return stack.Peek();
            return null;
        }

        /// <summary>
        /// Deep-copies a list by serializing it to JSON and back with Json.NET default settings, so
        /// the elements come back as the declared type T.
        /// </summary>
        private List<T> CopyAll<T>(List<T> list)
        {
            return JsonConvert.DeserializeObject<List<T>>(JsonConvert.SerializeObject(list));
        }

        /// <summary>
        /// Shallow reflection copy: builds a new T through its public parameterless constructor
        /// (Activator throws if there is none) and copies every public property that is both
        /// readable and writable. Reference values such as lists are shared with the original, not
        /// duplicated.
        /// </summary>
        private T CopyClass<T>(T obj) where T : notnull
        {
            T copy = (T)Activator.CreateInstance(typeof(T))!;
            foreach (PropertyInfo property in obj.GetType().GetProperties())
            {
                if (property.CanWrite && property.CanRead)
                {
                    object? value = property.GetValue(obj);
                    if (copy.GetType().GetProperty(property.Name) != null)
                        copy.GetType().GetProperty(property.Name)!.SetValue(copy, value);
                }
            }
            return copy;
        }

        /// <summary>
        /// Each branch calls CopyClass with the tested type, so the copy is created as exactly that
        /// type even when the item is a subclass of it. PropertyItemString is tested last, so a
        /// type that passes an earlier test is handled there. An item of any other type is not
        /// added, so it drops out of the snapshot and never yields an undo entry.
        /// </summary>
        private void CopyItem(SVPropertyGrid.PropertyItemGeneric item, List<SVPropertyGrid.PropertyItemGeneric> newItems)
        {
            if (item is SVPropertyGrid.PropertyItemDropDownList)
                newItems.Add(CopyClass(item as SVPropertyGrid.PropertyItemDropDownList));
            else if (item is SVPropertyGrid.PropertyItemInt32)
                newItems.Add(CopyClass(item as SVPropertyGrid.PropertyItemInt32));
            else if (item is SVPropertyGrid.PropertyItemBoolean)
                newItems.Add(CopyClass(item as SVPropertyGrid.PropertyItemBoolean));
            else if (item is SVPropertyGrid.PropertyItemColor)
                newItems.Add(CopyClass(item as SVPropertyGrid.PropertyItemColor));
            else if (item is SVPropertyGrid.PropertyItemImage)
                newItems.Add(CopyClass(item as SVPropertyGrid.PropertyItemImage));
            else if (item is SVPropertyGrid.PropertyItemDouble)
                newItems.Add(CopyClass(item as SVPropertyGrid.PropertyItemDouble));
            else if (item is SVPropertyGrid.PropertyItemFile)
                newItems.Add(CopyClass(item as SVPropertyGrid.PropertyItemFile));
            else if (item is SVPropertyGrid.PropertyItemDirectory)
                newItems.Add(CopyClass(item as SVPropertyGrid.PropertyItemDirectory));
            else if (item is SVPropertyGrid.PropertyItemString)
                newItems.Add(CopyClass(item as SVPropertyGrid.PropertyItemString));
        }
    }

    /// <summary>
    /// One undo record whose Operation decides which fields are filled: Items is set only by Update
    /// entries and is null otherwise, and Data is filled by Add and Remove entries.
    /// </summary>
    public class UndoItem
    {
        public UndoOperation Operation { get; set; }
        /// <summary>
        /// The string members default to empty, which they keep when an operation does not set
        /// them, such as ControlName on an Add entry.
        /// </summary>
        public string ControlTitle { get; set; } = string.Empty;
        public string ControlName { get; set; } = string.Empty;
        public string Data { get; set; } = string.Empty;
        public List<SVPropertyGrid.PropertyItemGeneric> Items { get; set; }
    }
}
