/*
 * Builds and caches the tags of one named program, either as a flat read-only list or as a tree.
 * Raw tag records in tagRecords are resolved against a type table supplied through SetDataTypes.
 * Records are visited in text order, and each is expanded into a parent entry, its array elements
 * and its members. Marked members recurse through the same expansion. GetTagsList then filters the
 * flat list by tag kind or by wildcard include and exclude patterns. Records that cannot be
 * resolved are reported through the Error event, and ResetCache marks both cached views for
 * rebuilding.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Text.RegularExpressions;


namespace JaltaTec.DalveRa.AB.Logix.Net
{
    /// <summary>
    /// Holds one program's tag records and the type table, and produces the list and tree views
    /// from them. SetDataTypes must be called before any GetTagsList or GetTagsTreeNode call,
    /// because every AppendNode overload reads mUdts without a null check.
    /// </summary>
    public class LogixProgram
    {
        /// <summary>
        /// Hidden from debugger variable windows, like the other backing fields here, so that only
        /// the public surface shows while debugging.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string mProgramName;
        /// <summary>
        /// The name is fixed at construction and is also built into every error message that
        /// AppendNode raises.
        /// </summary>
        public string Name { get { return mProgramName; } }


        /// <summary>
        /// The type table, keyed by type code. AppendNode looks up each record's own type here, and
        /// then the type of each of that type's members. It stays null until SetDataTypes assigns a
        /// private copy.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Dictionary<UInt16, BlockRecord> mUdts;

        /// <summary>
        /// Sorts tagRecords in place every time it is read and then returns that same list. Reading
        /// the property therefore changes the order of tagRecords itself, and both the list builder
        /// and the tree builder see records in Comparison order.
        /// </summary>
        internal List<FileRecord> SortedTags { get { tagRecords.Sort(Comparison); return tagRecords; } }
        /// <summary>
        /// Raw records of this program. Other code adds to them, and they are only read and sorted
        /// here.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal List<FileRecord> tagRecords = new List<FileRecord>();

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal List<string> tagNames = new List<string>();
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal List<string> excludedNames = new List<string>();
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal List<string> reservedNames = new List<string>();
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal List<LogixTag> flatTags = new List<LogixTag>();
        /// <summary>
        /// Root of the cached tree that GetTagsTreeNode fills. The same instance is cleared and
        /// reused on every rebuild, so callers who hold it see the new contents.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal TreeNode<LogixTag> tagTree = new TreeNode<LogixTag>();

        /// <summary>
        /// Starts true so that the first seven-argument GetTagsList call builds flatTags.
        /// ResetCache sets it to true again.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool mUpdatePending = true;
        /// <summary>
        /// Starts true so that the first GetTagsTreeNode call builds tagTree. ResetCache sets it to
        /// true again.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool mTreePending = true;

        /// <summary>
        /// Stores only the name. The type table arrives later through SetDataTypes.
        /// </summary>
        public LogixProgram(string programName)
        {
            mProgramName = programName;
        }


        /// <summary>
        /// Comparison for sorting tag records.
        /// </summary>
        private static int Comparison(FileRecord a, FileRecord b)
        {
            // Uses String.Compare with two arguments, so the order follows the current culture's
            // comparison rules and not raw character codes.
            return (String.Compare(a.Text, b.Text));
        }


        /// <summary>
        /// Filters the cached flat list. Hide flags are tested first, then exclude patterns, then
        /// include patterns. An empty include filter keeps every tag that survives the earlier
        /// tests. Neither filter string may be null, because both have their Length read directly.
        /// </summary>
        public ReadOnlyCollection<LogixTag> GetTagsList(string includeFilter, string excludeFilter, 
                bool ignoreCase, bool hideADTs, bool hideMDTs, bool hidePDTs, bool hideUDTs)
        {
            // flatTags is rebuilt only when pending. Otherwise the list from the last build is
            // reused, including a list left by the four-argument overload.
            if (mUpdatePending)
            {
                mUpdatePending = false;
                // Clears the list before rebuilding, so a rebuild never adds entries on top of an
                // earlier build.
                flatTags.Clear();

                // Going through SortedTags means the list follows the sorted record order, with
                // each record's elements and members directly after it.
                foreach (FileRecord tg in SortedTags)
                {
                    // Records whose text starts with the string-table entry 889 are left out of
                    // the list. The tree and the other list builder each test their own table
                    // entry for this prefix.
                    if (tg.Text.StartsWith(Strings.GetString(889)))
                        continue;

                    // Calls the two-argument overload, which expands structure members without any
                    // hiding.
                    AppendNode(ref flatTags, tg);
                }
            }

            // A fresh list on every call, so each returned ReadOnlyCollection wraps its own
            // snapshot, and later rebuilds of flatTags do not change what an earlier caller got.
            List<LogixTag> list = new List<LogixTag>();

            // Patterns may be separated by either ';' or ','. For example, "a,b;c" yields the
            // three patterns "a", "b" and "c".
            char[] delimit = { ';', ',' };

            foreach (LogixTag tg in flatTags)
            {
                // Each of the four hide flags drops a tag as soon as the matching property on the
                // tag is true. These tests run before any pattern work.
                if (hideADTs && tg.IsADT)
                    continue;

                if (hideMDTs && tg.IsMDT)
                    continue;

                if (hidePDTs && tg.IsPDT)
                    continue;

                if (hideUDTs && tg.IsUDT)
                    continue;

                // Exclusion wins over inclusion, because a tag that matches any exclude pattern is
                // skipped before the include patterns are looked at.
                if (excludeFilter.Length > 0)
                {
                    // The filter string is split again for every tag, and a WildcardRegex is built
                    // for each pattern on each pass.
                    string[] exclude = excludeFilter.Split(delimit);

                    bool skip = false;
                    foreach (string ex in exclude)
                    {
                        // ignoreCase applies the same way to every pattern, in both the exclude
                        // and the include tests.
                        RegexOptions ro = ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.None;
                        WildcardRegex rex = new WildcardRegex(ex, ro);
                        if (rex.IsMatch(tg.Name))
                        {
                            skip = true;
                            break;
                        }
                    }

                    // Skips to the next tag. The include test is never reached for an excluded
                    // tag.
                    if (skip)
                        continue;
                }

                // With include patterns present, a tag is kept only if at least one pattern
                // matches its name. The break stops it from being added more than once when
                // several patterns match.
                if (includeFilter.Length > 0)
                {
                    string[] include = includeFilter.Split(delimit);

                    foreach (string inc in include)
                    {
                        RegexOptions ro = ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.None;
                        WildcardRegex rex = new WildcardRegex(inc, ro);
                        if (rex.IsMatch(tg.Name))
                        {
                            list.Add(tg);
                            break;
                        }
                    }
                }
                else
                {
                    // An empty include filter keeps every tag that was not hidden or excluded.
                    list.Add(tg);
                }
            }

            // The read-only wrapper stops callers from adding or removing entries in the returned
            // list.
            return new ReadOnlyCollection<LogixTag>(list);
        }


        /// <summary>
        /// Unlike the seven-argument overload, this one rebuilds flatTags on every call and applies
        /// hideStructures during the build, not afterwards. Clearing mUpdatePending means a later
        /// seven-argument call reuses the list built here, with these structure choices, until
        /// ResetCache runs.
        /// </summary>
        public ReadOnlyCollection<LogixTag> GetTagsList(string includeFilter, string excludeFilter, bool ignoreCase, bool hideStructures)
        {
            // Set before the rebuild, so the cache counts as current no matter what the caller
            // passed.
            mUpdatePending = false;
            flatTags.Clear();

            // Records are expanded in sorted order through the three-argument AppendNode, which
            // can leave out structure types and marked members.
            foreach (FileRecord tg in SortedTags)
            {
                // Uses string-table entry 890 as the prefix for records that are left out of this
                // build.
                if (tg.Text.StartsWith(Strings.GetString(890)))
                    continue;

                // hideStructures goes through to AppendNode. A record whose resolved type has
                // HasHighBit set adds nothing at all.
                AppendNode(ref flatTags, tg, hideStructures);
            }

            List<LogixTag> list = new List<LogixTag>();

            char[] delimit = { ';', ',' };

            foreach (LogixTag tg in flatTags)
            {
                // Applies the same exclude-then-include pattern logic as the seven-argument
                // overload, but without the four kind flags.
                if (excludeFilter.Length > 0)
                {
                    string[] exclude = excludeFilter.Split(delimit);

                    bool skip = false;
                    foreach (string ex in exclude)
                    {
                        RegexOptions ro = ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.None;
                        WildcardRegex rex = new WildcardRegex(ex, ro);
                        if (rex.IsMatch(tg.Name))
                        {
                            skip = true;
                            break;
                        }
                    }

                    if (skip)
                        continue;
                }

                // An include match adds the tag once and stops testing the remaining patterns for
                // that tag.
                if (includeFilter.Length > 0)
                {
                    string[] include = includeFilter.Split(delimit);

                    foreach (string inc in include)
                    {
                        RegexOptions ro = ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.None;
                        WildcardRegex rex = new WildcardRegex(inc, ro);
                        if (rex.IsMatch(tg.Name))
                        {
                            list.Add(tg);
                            break;
                        }
                    }
                }
                else
                {
                    // With no include patterns, every tag left after exclusion is returned.
                    list.Add(tg);
                }
            }

            return new ReadOnlyCollection<LogixTag>(list);
        }


        /// <summary>
        /// Keeps structures, because it passes hideStructures as false. It always rebuilds flatTags
        /// through the four-argument overload.
        /// </summary>
        public ReadOnlyCollection<LogixTag> GetTagsList(string includeFilter, string excludeFilter, bool ignoreCase)
        {
            return GetTagsList(includeFilter, excludeFilter, ignoreCase, false);
        }


        /// <summary>
        /// Uses no pattern filters and ignores case. Because it goes through the cached
        /// seven-argument overload, it can return a list that an earlier call built.
        /// </summary>
        public ReadOnlyCollection<LogixTag> GetTagsList(bool hideADTs, bool hideMDTs, bool hidePDTs, bool hideUDTs)
        {
            return GetTagsList("", "", true, hideADTs, hideMDTs, hidePDTs, hideUDTs);
        }

        /// <summary>
        /// Uses no pattern filters, and always rebuilds with the given hideStructures value.
        /// </summary>
        public ReadOnlyCollection<LogixTag> GetTagsList(bool hideStructures)
        {
            return GetTagsList("", "", true, hideStructures);
        }


        /// <summary>
        /// Returns every tag. The chain runs through the three-argument overload into the
        /// four-argument one with hideStructures false, so flatTags is rebuilt.
        /// </summary>
        public ReadOnlyCollection<LogixTag> GetTagsList()
        {
            return GetTagsList("", "", true);
        }


        /// <summary>
        /// Builds the tree once and reuses it until ResetCache marks it pending again. The returned
        /// node is the shared tagTree root, not a copy.
        /// </summary>
        public TreeNode<LogixTag> GetTagsTreeNode()
        {
            // The flag is cleared before the build starts. If a record raises an error part way
            // through, the partly filled tree still counts as current.
            if (mTreePending)
            {
                mTreePending = false;
                // Empties the existing root instead of replacing it, so references to tagTree held
                // elsewhere stay valid.
                tagTree.ClearNodes();

                foreach (FileRecord tg in SortedTags)
                {
                    // String-table entry 887 supplies the prefix of records kept out of the tree.
                    if (tg.Text.StartsWith(Strings.GetString(887)))
                        continue;

                    AppendNode(ref tagTree, tg);
                }
            }

            // Tree nodes are keyed by full tag names, and each element and member becomes a child
            // of the node for its container.
            return tagTree;
        }

        /// <summary>
        /// Marks both views stale. The next GetTagsTreeNode call and the next seven-argument
        /// GetTagsList call then rebuild from tagRecords and the current type table.
        /// </summary>
        internal void ResetCache()
        {
            mUpdatePending = true;
            mTreePending = true;
        }


        /// <summary>
        /// Appends a Tag to the tree of Logix Tags.
        /// </summary>
        private void AppendNode(ref TreeNode<LogixTag> mTagsTreeNode, FileRecord tg)
        {
            // Expands one record into tree nodes: a node for the record, one child per array
            // element, and a child for each member of the type. Marked members recurse with a new
            // record whose name carries the full path.
            BlockRecord uh;

            bool udtFound;

            // When IsNone is set, only the low byte of the type code is used as the key. For
            // example, a code of 0x1234 is looked up as 0x34. Otherwise the full 16-bit code is
            // used.
            if (!tg.IsNone)
                udtFound = mUdts.TryGetValue(tg.TypeCode, out uh);
            else
            {
                UInt16 symType = (UInt16)(tg.TypeCode & 0xFF);
                udtFound = mUdts.TryGetValue(symType, out uh);
            }

            // An unknown type adds no node for this record. The error names the program, the
            // record text, the flags, the type code and IsFlagged, with flags and code formatted
            // using string-table entry 160.
            if (!udtFound)
            {
                RaiseError(new BrowseEventArgs(BrowseEventArgs.Categories.GENERAL, 
                    Strings.GetString(880) + this.Name + 
                    Strings.GetString(149) + tg.Text + Strings.GetString(170) + tg.Flags.ToString(Strings.GetString(160)) + 
                    Strings.GetString(189) + tg.TypeCode.ToString(Strings.GetString(160)) + Strings.GetString(184) + tg.IsFlagged.ToString()));
                return;
            }


            // The dimension tests run in a fixed order: three, then two, then one. The first
            // property that is true decides the shape, and a record with none of them is treated
            // as a single value with members.
            if (tg.IsKindThree)
            {
                // The innermost dimension comes from size. A type with IsSpecialRecord has 32
                // elements per unit, so a size of 2 gives 64 elements.
                UInt32 tgNumElements = tg.size;
                if (uh.IsSpecialRecord)
                    tgNumElements = tg.size * 32;

                // The parent node's count is the product of all three dimensions. For example,
                // position 2, offset 3 and an inner count of 4 give 24, and the node has 24
                // element children. The product is cast to int.
                LogixTag lt = new LogixTag(tg.Text, uh.Name + Strings.GetString(181) + tg.position.ToString() +
                        Strings.GetString(183) + tg.offset.ToString() + Strings.GetString(183) + tgNumElements.ToString() + Strings.GetString(177),
                        (int)(tgNumElements * tg.offset * tg.position),
                        !uh.HasHighBit, uh.IsLongForm, uh.IsPseudoEntry, uh.HasPathSeparator, uh.IsReservedRange, uh.IsUserRange);
                // AddNode returns the new child, which is then used as the parent for every
                // element node of this record.
                TreeNode<LogixTag> node0 = mTagsTreeNode.AddNode(tg.Text, lt);

                // position is the outer index i, offset is the middle index j and the inner count
                // is k. Each element name carries all three indices, joined by the string-table
                // separators 181, 183 and 177.
                for (int i = 0; i < tg.position; i++)
                {
                    for (int j = 0; j < tg.offset; j++)
                    {
                        for (int k = 0; k < tgNumElements; k++)
                        {
                            string next = tg.Text + Strings.GetString(181) + i.ToString() + Strings.GetString(183) + j.ToString() + Strings.GetString(183) + k.ToString() + Strings.GetString(177);

                            // Each element node has a count of 1 and takes its flags from the
                            // element type uh, in the same way as the parent node.
                            lt = new LogixTag(next, uh.Name, 1,
                                    !uh.HasHighBit, uh.IsLongForm, uh.IsPseudoEntry, uh.HasPathSeparator, uh.IsReservedRange, uh.IsUserRange);
                            TreeNode<LogixTag> node1 = node0.AddNode(next, lt);

                            // Every element gets a full copy of the type's members as its own
                            // children, so the tree grows with elements multiplied by members.
                            foreach (TableEntry um in uh.Blocks)
                            {
                                // Entries with IsBlockType set are not members to show and add
                                // nothing.
                                if (um.IsBlockType)
                                    continue;

                                // A member's name is the element name, the separator from
                                // string-table entry 179 and the member label.
                                string next2 = next + Strings.GetString(179) + um.Label;
                                BlockRecord uh2;
                                bool udtFound2;
                                // When the record has IsNone set, the member lookup uses the low
                                // byte of the outer record's type code and not the member's
                                // TypeCode. Otherwise the member's own code is the key.
                                if (!tg.IsNone)
                                    udtFound2 = mUdts.TryGetValue(um.TypeCode, out uh2);
                                else
                                {
                                    ushort symType = (ushort)(tg.TypeCode & 0xFF);
                                    udtFound2 = mUdts.TryGetValue(symType, out uh2);
                                }

                                // A missing member type ends the whole AppendNode call, not just
                                // this member. Nodes already added for earlier elements and
                                // members stay in the tree.
                                if (!udtFound2)
                                {
                                    RaiseError(new BrowseEventArgs(BrowseEventArgs.Categories.GENERAL, 
                                        Strings.GetString(880) + this.Name + 
                                        Strings.GetString(149) + tg.Text + Strings.GetString(170) + tg.Flags.ToString(Strings.GetString(160)) + 
                                        Strings.GetString(189) + tg.TypeCode.ToString(Strings.GetString(160)) + Strings.GetString(184) + tg.IsFlagged.ToString()));
                                    return;
                                }

                                // A marked member is expanded recursively as a record of its own.
                                // Its flags and Index come from the member entry and IsLongForm
                                // comes from the member's type, so its array shape is decided by
                                // that record's kind properties.
                                if (um.IsMarked)
                                {
                                    FileRecord st = new FileRecord(next2, um.Flags, um.Index, uh2.IsLongForm);
                                    // Recursing under node1 attaches the member's whole subtree
                                    // beneath the element it belongs to.
                                    AppendNode(ref node1, st);
                                }
                                else if (um.CompressionMethod)
                                {
                                    // For a member array, Index is the element count, multiplied
                                    // by 32 for IsSpecialRecord. For example, Index 3 gives 96
                                    // element nodes.
                                    int arrLen = um.Index;
                                    if (um.IsSpecialRecord)
                                        arrLen = arrLen * 32;
                                    lt = new LogixTag(next2, uh2.Name + Strings.GetString(181) + arrLen.ToString() + Strings.GetString(177),
                                            arrLen, true, uh2.IsLongForm, uh2.IsPseudoEntry, uh2.HasPathSeparator, uh2.IsReservedRange, uh2.IsUserRange);
                                    TreeNode<LogixTag> node2 = node1.AddNode(next2, lt);
                                    // Member-array elements are leaves. They get a count of 1 and
                                    // are not expanded further.
                                    for (int element = 0; element < arrLen; element++)
                                    {
                                        string next3 = next2 + Strings.GetString(181) + element.ToString() + Strings.GetString(177);
                                        lt = new LogixTag(next3, uh2.Name, 1, true, uh2.IsLongForm, uh2.IsPseudoEntry, uh2.HasPathSeparator, uh2.IsReservedRange, uh2.IsUserRange);
                                        TreeNode<LogixTag> node3 = node2.AddNode(next3, lt);
                                    }
                                }
                                else
                                {
                                    // A plain member becomes a single leaf node with a count of 1.
                                    lt = new LogixTag(next2, uh2.Name, 1, true, uh2.IsLongForm, uh2.IsPseudoEntry, uh2.HasPathSeparator, uh2.IsReservedRange, uh2.IsUserRange);
                                    TreeNode<LogixTag> node2 = node1.AddNode(next2, lt);
                                }
                            }
                        }
                    }
                }
            }
            else if (tg.IsKindTwo)
            {
                // A two-dimensional record: offset is the outer index and the possibly multiplied
                // size is the inner one. For example, offset 2 and size 3 give a parent count of 6
                // and six element children.
                UInt32 tgNumElements = tg.size;
                if (uh.IsSpecialRecord)
                    tgNumElements = tg.size * 32;

                // The type label shows both dimensions, and the count is their product cast to
                // int.
                LogixTag lt = new LogixTag(tg.Text, uh.Name + Strings.GetString(181) + tg.offset.ToString() +
                        Strings.GetString(183) + tgNumElements.ToString() + Strings.GetString(177),
                        (int)(tgNumElements * tg.offset),
                        !uh.HasHighBit, uh.IsLongForm, uh.IsPseudoEntry, uh.HasPathSeparator, uh.IsReservedRange, uh.IsUserRange);
                TreeNode<LogixTag> node0 = mTagsTreeNode.AddNode(tg.Text, lt);

                // Element names carry the indices i and j, so the pairs run from (0,0) through to
                // (offset-1, inner-1).
                for (int i = 0; i < tg.offset; i++)
                {
                    for (int j = 0; j < tgNumElements; j++)
                    {
                        string next = tg.Text + Strings.GetString(181) + i.ToString() + Strings.GetString(183) + j.ToString() + Strings.GetString(177);

                        lt = new LogixTag(next, uh.Name, 1,
                                !uh.HasHighBit, uh.IsLongForm, uh.IsPseudoEntry, uh.HasPathSeparator, uh.IsReservedRange, uh.IsUserRange);
                        TreeNode<LogixTag> node1 = node0.AddNode(next, lt);

                        // The member expansion below matches the three-dimensional case, including
                        // the early return on a missing member type.
                        foreach (TableEntry um in uh.Blocks)
                        {
                            if (um.IsBlockType)
                                continue;

                            string next2 = next + Strings.GetString(179) + um.Label;
                            BlockRecord uh2;
                            bool udtFound2;
                            if (!tg.IsNone)
                                udtFound2 = mUdts.TryGetValue(um.TypeCode, out uh2);
                            else
                            {
                                ushort symType = (ushort)(tg.TypeCode & 0xFF);
                                udtFound2 = mUdts.TryGetValue(symType, out uh2);
                            }

                            if (!udtFound2)
                            {
                                RaiseError(new BrowseEventArgs(BrowseEventArgs.Categories.GENERAL, 
                                    Strings.GetString(880) + this.Name + 
                                    Strings.GetString(149) + tg.Text + Strings.GetString(170) + tg.Flags.ToString(Strings.GetString(160)) + 
                                    Strings.GetString(189) + tg.TypeCode.ToString(Strings.GetString(160)) + Strings.GetString(184) + tg.IsFlagged.ToString()));
                                return;
                            }

                            // Marked members recurse under the current element node, as in the
                            // other shapes.
                            if (um.IsMarked)
                            {
                                FileRecord st = new FileRecord(next2, um.Flags, um.Index, uh2.IsLongForm);
                                AppendNode(ref node1, st);
                            }
                            else if (um.CompressionMethod)
                            {
                                int arrLen = um.Index;
                                if (um.IsSpecialRecord)
                                    arrLen = arrLen * 32;
                                lt = new LogixTag(next2, uh2.Name + Strings.GetString(181) + arrLen.ToString() + Strings.GetString(177),
                                        arrLen, true, uh2.IsLongForm, uh2.IsPseudoEntry, uh2.HasPathSeparator, uh2.IsReservedRange, uh2.IsUserRange);
                                TreeNode<LogixTag> node2 = node1.AddNode(next2, lt);
                                for (int element = 0; element < arrLen; element++)
                                {
                                    string next3 = next2 + Strings.GetString(181) + element.ToString() + Strings.GetString(177);
                                    lt = new LogixTag(next3, uh2.Name, 1, true, uh2.IsLongForm, uh2.IsPseudoEntry, uh2.HasPathSeparator, uh2.IsReservedRange, uh2.IsUserRange);
                                    TreeNode<LogixTag> node3 = node2.AddNode(next3, lt);
                                }
                            }
                            else
                            {
                                lt = new LogixTag(next2, uh2.Name, 1, true, uh2.IsLongForm, uh2.IsPseudoEntry, uh2.HasPathSeparator, uh2.IsReservedRange, uh2.IsUserRange);
                                TreeNode<LogixTag> node2 = node1.AddNode(next2, lt);
                            }
                        }
                    }
                }
            }
            else if (tg.IsKindOne)
            {
                // A one-dimensional record: the element count is size, or size times 32 for
                // IsSpecialRecord, and each element name carries a single index.
                UInt32 tgNumElements = tg.size;
                if (uh.IsSpecialRecord)
                    tgNumElements = tg.size * 32;

                // The parent's type label carries the single count, and its count field holds the
                // same number.
                LogixTag lt = new LogixTag(tg.Text, uh.Name + Strings.GetString(181) + tgNumElements.ToString() + Strings.GetString(177),
                        (int)tgNumElements,
                        !uh.HasHighBit, uh.IsLongForm, uh.IsPseudoEntry, uh.HasPathSeparator, uh.IsReservedRange, uh.IsUserRange);
                TreeNode<LogixTag> node0 = mTagsTreeNode.AddNode(tg.Text, lt);

                // Each of the tgNumElements elements gets its own node, and each of those gets its
                // own member children below.
                for (int i = 0; i < tgNumElements; i++)
                {
                    string next = tg.Text + Strings.GetString(181) + i.ToString() + Strings.GetString(177);

                    lt = new LogixTag(next, uh.Name, 1,
                            !uh.HasHighBit, uh.IsLongForm, uh.IsPseudoEntry, uh.HasPathSeparator, uh.IsReservedRange, uh.IsUserRange);
                    TreeNode<LogixTag> node1 = node0.AddNode(next, lt);

                    // Member handling is the same as in the multi-dimensional cases, with node1 as
                    // the parent of each element's members.
                    foreach (TableEntry um in uh.Blocks)
                    {
                        if (um.IsBlockType)
                            continue;

                        string next2 = next + Strings.GetString(179) + um.Label;
                        BlockRecord uh2;
                        bool udtFound2;
                        if (!tg.IsNone)
                            udtFound2 = mUdts.TryGetValue(um.TypeCode, out uh2);
                        else
                        {
                            ushort symType = (ushort)(tg.TypeCode & 0xFF);
                            udtFound2 = mUdts.TryGetValue(symType, out uh2);
                        }

                        if (!udtFound2)
                        {
                            RaiseError(new BrowseEventArgs(BrowseEventArgs.Categories.GENERAL, 
                                Strings.GetString(880) + this.Name + 
                                Strings.GetString(149) + tg.Text + Strings.GetString(170) + tg.Flags.ToString(Strings.GetString(160)) + 
                                Strings.GetString(189) + tg.TypeCode.ToString(Strings.GetString(160)) + Strings.GetString(184) + tg.IsFlagged.ToString()));
                            return;
                        }

                        // A marked member of a one-dimensional element recurses under that
                        // element's node.
                        if (um.IsMarked)
                        {
                            FileRecord st = new FileRecord(next2, um.Flags, um.Index, uh2.IsLongForm);
                            AppendNode(ref node1, st);
                        }
                        else if (um.CompressionMethod)
                        {
                            int arrLen = um.Index;
                            if (um.IsSpecialRecord)
                                arrLen = arrLen * 32;
                            lt = new LogixTag(next2, uh2.Name + Strings.GetString(181) + arrLen.ToString() + Strings.GetString(177),
                                    arrLen, true, uh2.IsLongForm, uh2.IsPseudoEntry, uh2.HasPathSeparator, uh2.IsReservedRange, uh2.IsUserRange);
                            TreeNode<LogixTag> node2 = node1.AddNode(next2, lt);
                            for (int element = 0; element < arrLen; element++)
                            {
                                string next3 = next2 + Strings.GetString(181) + element.ToString() + Strings.GetString(177);
                                lt = new LogixTag(next3, uh2.Name, 1, true, uh2.IsLongForm, uh2.IsPseudoEntry, uh2.HasPathSeparator, uh2.IsReservedRange, uh2.IsUserRange);
                                TreeNode<LogixTag> node3 = node2.AddNode(next3, lt);
                            }
                        }
                        else
                        {
                            lt = new LogixTag(next2, uh2.Name, 1, true, uh2.IsLongForm, uh2.IsPseudoEntry, uh2.HasPathSeparator, uh2.IsReservedRange, uh2.IsUserRange);
                            TreeNode<LogixTag> node2 = node1.AddNode(next2, lt);
                        }
                    }
                }
            }
            else
            {
                // A record with no dimension property becomes one node with a count of 1. Its
                // members hang directly under it instead of under element nodes.
                LogixTag lt = new LogixTag(tg.Text, uh.Name, 1,
                        !uh.HasHighBit, uh.IsLongForm, uh.IsPseudoEntry, uh.HasPathSeparator, uh.IsReservedRange, uh.IsUserRange);
                TreeNode<LogixTag> node0 = mTagsTreeNode.AddNode(tg.Text, lt);

                // Members are added straight under node0, because there are no element nodes in
                // this case.
                foreach (TableEntry um in uh.Blocks)
                {
                    if (um.IsBlockType)
                        continue;

                    // Member names here are built from the record text itself, not from an indexed
                    // element name.
                    string next2 = tg.Text + Strings.GetString(179) + um.Label;
                    BlockRecord uh2;
                    bool udtFound2;
                    if (!tg.IsNone)
                        udtFound2 = mUdts.TryGetValue(um.TypeCode, out uh2);
                    else
                    {
                        ushort symType = (ushort)(tg.TypeCode & 0xFF);
                        udtFound2 = mUdts.TryGetValue(symType, out uh2);
                    }

                    if (!udtFound2)
                    {
                        RaiseError(new BrowseEventArgs(BrowseEventArgs.Categories.GENERAL, 
                            Strings.GetString(880) + this.Name + 
                            Strings.GetString(149) + tg.Text + Strings.GetString(170) + tg.Flags.ToString(Strings.GetString(160)) + 
                            Strings.GetString(189) + tg.TypeCode.ToString(Strings.GetString(160)) + Strings.GetString(184) + tg.IsFlagged.ToString()));
                        return;
                    }

                    // A marked member recurses with node0 as its parent.
                    if (um.IsMarked)
                    {
                        FileRecord st = new FileRecord(next2, um.Flags, um.Index, uh2.IsLongForm);
                        // The ref argument is the local node0, so the recursion cannot replace the
                        // caller's tree root.
                        AppendNode(ref node0, st);
                    }
                    else if (um.CompressionMethod)
                    {
                        int arrLen = um.Index;
                        if (um.IsSpecialRecord)
                            arrLen = arrLen * 32;
                        lt = new LogixTag(next2, uh2.Name + Strings.GetString(181) + arrLen.ToString() + Strings.GetString(177),
                                arrLen, true, uh2.IsLongForm, uh2.IsPseudoEntry, uh2.HasPathSeparator, uh2.IsReservedRange, uh2.IsUserRange);
                        TreeNode<LogixTag> node2 = node0.AddNode(next2, lt);
                        for (int element = 0; element < arrLen; element++)
                        {
                            string next3 = next2 + Strings.GetString(181) + element.ToString() + Strings.GetString(177);
                            lt = new LogixTag(next3, uh2.Name, 1, true, uh2.IsLongForm, uh2.IsPseudoEntry, uh2.HasPathSeparator, uh2.IsReservedRange, uh2.IsUserRange);
                            TreeNode<LogixTag> node3 = node2.AddNode(next3, lt);
                        }
                    }
                    else
                    {
                        lt = new LogixTag(next2, uh2.Name, 1, true, uh2.IsLongForm, uh2.IsPseudoEntry, uh2.HasPathSeparator, uh2.IsReservedRange, uh2.IsUserRange);
                        TreeNode<LogixTag> node2 = node0.AddNode(next2, lt);
                    }
                }
            }
            // Control also reaches this point after a complete expansion. Any error exit has
            // already returned earlier.
            return;
        }


        /// <summary>
        /// Appends a Tag to the list of Logix Tags.
        /// </summary>
        private void AppendNode(ref List<LogixTag> list, FileRecord tg, bool hideStructures)
        {
            // Builds the same flat sequence as the tree builder, in depth-first order: parent,
            // then each element followed by its members. When hideStructures is true, types with
            // HasHighBit and marked members are left out.
            BlockRecord uh;

            bool udtFound;

            // The type is resolved with the same IsNone rule as the tree builder: the low byte of
            // the code when IsNone is set, the full code otherwise.
            if (!tg.IsNone)
                udtFound = mUdts.TryGetValue(tg.TypeCode, out uh);
            else
            {
                ushort symType = (ushort)(tg.TypeCode & 0xFF);
                udtFound = mUdts.TryGetValue(symType, out uh);
            }

            // An unresolved record adds nothing. This overload builds its message from a different
            // set of string-table entries than the tree builder does.
            if (!udtFound)
            {
                RaiseError(new BrowseEventArgs(BrowseEventArgs.Categories.GENERAL, 
                    Strings.GetString(20) + this.Name + 
                    Strings.GetString(57) + tg.Text + Strings.GetString(78) + tg.Flags.ToString(Strings.GetString(109)) + 
                    Strings.GetString(113) + tg.TypeCode.ToString(Strings.GetString(109)) + Strings.GetString(400) + tg.IsFlagged.ToString()));
                return;
            }


            string tagName = tg.Text;

            // With hideStructures, a record whose resolved type has HasHighBit set is dropped
            // completely, elements and members included. The check comes after the lookup, so an
            // unknown type still raises the error.
            if (hideStructures && uh.HasHighBit)
                return;


            // The shapes are tested in the same order and work the same way as in the tree
            // builder, except that entries are appended to the list instead of being added as
            // nodes.
            if (tg.IsKindThree)
            {
                UInt32 tgNumElements = tg.size;
                if (uh.IsSpecialRecord)
                    tgNumElements = tg.size * 32;

                // The parent entry's count is position × offset × inner count. For example, 2 × 3
                // × 4 gives 24, followed in the list by 24 element entries, each one with its
                // members after it.
                LogixTag lt = new LogixTag(tg.Text, uh.Name + Strings.GetString(429) + tg.position.ToString() +
                        Strings.GetString(443) + tg.offset.ToString() + Strings.GetString(443) + tgNumElements.ToString() + Strings.GetString(477),
                        (int)(tgNumElements * tg.offset * tg.position),
                        !uh.HasHighBit, uh.IsLongForm, uh.IsPseudoEntry, uh.HasPathSeparator, uh.IsReservedRange, uh.IsUserRange);

                // The parent entry goes in ahead of all its elements, which keeps the list in the
                // same depth-first order as the tree.
                list.Add(lt);

                // The loop order puts i outermost and k innermost, so element entries appear with
                // the last index changing fastest.
                for (int i = 0; i < tg.position; i++)
                {
                    for (int j = 0; j < tg.offset; j++)
                    {
                        for (int k = 0; k < tgNumElements; k++)
                        {
                            tagName = tg.Text + Strings.GetString(429) + i.ToString() + Strings.GetString(443) + j.ToString() + Strings.GetString(443) + k.ToString() + Strings.GetString(477);

                            lt = new LogixTag(tagName, uh.Name, 1,
                                    !uh.HasHighBit, uh.IsLongForm, uh.IsPseudoEntry, uh.HasPathSeparator, uh.IsReservedRange, uh.IsUserRange);

                            list.Add(lt);


                            // Each element is followed at once by its members, so the members of
                            // element (0,0,0) appear before element (0,0,1).
                            foreach (TableEntry um in uh.Blocks)
                            {
                                if (um.IsBlockType)
                                    continue;

                                // Marked members are skipped when structures are hidden. This is
                                // why the recursive call below is only reached when hideStructures
                                // is false, and why it can use the overload without that flag.
                                if (hideStructures && um.IsMarked)
                                    continue;

                                string tagName2 = tagName + Strings.GetString(479) + um.Label;

                                BlockRecord uh2;

                                bool udtFound2;

                                // The same IsNone rule as the top-level lookup: the outer record's
                                // low byte when IsNone is set, the member's own code otherwise.
                                if (!tg.IsNone)
                                    udtFound2 = mUdts.TryGetValue(um.TypeCode, out uh2);
                                else
                                {
                                    ushort symType = (ushort)(tg.TypeCode & 0xFF);
                                    udtFound2 = mUdts.TryGetValue(symType, out uh2);
                                }

                                if (!udtFound2)
                                {
                                    RaiseError(new BrowseEventArgs(BrowseEventArgs.Categories.GENERAL, 
                                        Strings.GetString(20) + this.Name + 
                                        Strings.GetString(57) + tg.Text + Strings.GetString(78) + tg.Flags.ToString(Strings.GetString(109)) + 
                                        Strings.GetString(113) + tg.TypeCode.ToString(Strings.GetString(109)) + Strings.GetString(400) + tg.IsFlagged.ToString()));
                                    return;
                                }

                                // A marked member is expanded into the same list as a record of
                                // its own, so its entries follow directly after the member
                                // position where it was found.
                                if (um.IsMarked)
                                {
                                    FileRecord st = new FileRecord(tagName2, um.Flags, um.Index, uh2.IsLongForm);
                                    // Recurses through the two-argument overload. This happens
                                    // only when hideStructures is false, because marked members
                                    // were skipped earlier otherwise.
                                    AppendNode(ref list, st);
                                }
                                else if (um.CompressionMethod)
                                {
                                    // The member array's length is Index, multiplied by 32 for
                                    // IsSpecialRecord. For example, Index 3 gives 96.
                                    int arrLen = um.Index;
                                    if (um.IsSpecialRecord)
                                        arrLen = arrLen * 32;

                                    // The length is narrowed to ushort before it is used, so the
                                    // count stored, the label and the loop bound are all the value
                                    // modulo 65536.
                                    ushort arrLen2 = (ushort)arrLen;

                                    // Member entries take their fourth argument from !um.IsMarked,
                                    // which is always true on this path. The pseudo, separator and
                                    // range flags come from the member entry, not from its type.
                                    list.Add(new LogixTag(tagName2, uh2.Name + Strings.GetString(429) + arrLen2.ToString() + Strings.GetString(477),
                                            arrLen2, !um.IsMarked, uh2.IsLongForm, um.IsPseudoEntry, um.HasPathSeparator, um.IsReservedRange,
                                            um.IsUserRange));

                                    // One entry follows per member-array element. Element names
                                    // are the member name plus the bracketing separators 429 and
                                    // 477.
                                    for (int element = 0; element < arrLen2; element++)
                                        list.Add(new LogixTag(tagName2 + Strings.GetString(429) + element.ToString() + Strings.GetString(477), uh2.Name, 1,
                                                !um.IsMarked, uh2.IsLongForm, um.IsPseudoEntry, um.HasPathSeparator, um.IsReservedRange, um.IsUserRange));
                                }
                                else
                                {
                                    // A plain member adds a single entry with a count of 1.
                                    list.Add(new LogixTag(tagName2, uh2.Name, 1,
                                            !um.IsMarked, uh2.IsLongForm, um.IsPseudoEntry, um.HasPathSeparator, um.IsReservedRange, um.IsUserRange));
                                }
                            }
                        }
                    }
                }
            }
            else if (tg.IsKindTwo)
            {
                // The two-dimensional case: offset × inner count entries follow the parent. For
                // example, 2 × 3 gives six element entries.
                UInt32 tgNumElements = tg.size;
                if (uh.IsSpecialRecord)
                    tgNumElements = tg.size * 32;

                LogixTag lt = new LogixTag(tg.Text, uh.Name + Strings.GetString(429) + tg.offset.ToString() +
                        Strings.GetString(443) + tgNumElements.ToString() + Strings.GetString(477),
                        (int)(tgNumElements * tg.offset),
                        !uh.HasHighBit, uh.IsLongForm, uh.IsPseudoEntry, uh.HasPathSeparator, uh.IsReservedRange, uh.IsUserRange);

                // The parent is appended before the element loop, as in the other shapes.
                list.Add(lt);

                for (int i = 0; i < tg.offset; i++)
                {
                    for (int j = 0; j < tgNumElements; j++)
                    {
                        tagName = tg.Text + Strings.GetString(429) + i.ToString() + Strings.GetString(443) + j.ToString() + Strings.GetString(477);

                        lt = new LogixTag(tagName, uh.Name, 1,
                                !uh.HasHighBit, uh.IsLongForm, uh.IsPseudoEntry, uh.HasPathSeparator, uh.IsReservedRange, uh.IsUserRange);

                        list.Add(lt);


                        foreach (TableEntry um in uh.Blocks)
                        {
                            if (um.IsBlockType)
                                continue;

                            // The same structure-hiding rule applies to the members of every
                            // element.
                            if (hideStructures && um.IsMarked)
                                continue;

                            string tagName2 = tagName + Strings.GetString(479) + um.Label;

                            BlockRecord uh2;

                            bool udtFound2;

                            if (!tg.IsNone)
                                udtFound2 = mUdts.TryGetValue(um.TypeCode, out uh2);
                            else
                            {
                                ushort symType = (ushort)(tg.TypeCode & 0xFF);
                                udtFound2 = mUdts.TryGetValue(symType, out uh2);
                            }

                            if (!udtFound2)
                            {
                                RaiseError(new BrowseEventArgs(BrowseEventArgs.Categories.GENERAL, 
                                    Strings.GetString(20) + this.Name + 
                                    Strings.GetString(57) + tg.Text + Strings.GetString(78) + tg.Flags.ToString(Strings.GetString(109)) + 
                                    Strings.GetString(113) + tg.TypeCode.ToString(Strings.GetString(109)) + Strings.GetString(400) + tg.IsFlagged.ToString()));
                                return;
                            }

                            // Marked members recurse here only when hideStructures is false, as in
                            // the three-dimensional case.
                            if (um.IsMarked)
                            {
                                FileRecord st = new FileRecord(tagName2, um.Flags, um.Index, uh2.IsLongForm);
                                AppendNode(ref list, st);
                            }
                            else if (um.CompressionMethod)
                            {
                                int arrLen = um.Index;
                                if (um.IsSpecialRecord)
                                    arrLen = arrLen * 32;

                                // The same 16-bit narrowing of the member-array length applies
                                // here.
                                ushort arrLen2 = (ushort)arrLen;

                                list.Add(new LogixTag(tagName2, uh2.Name + Strings.GetString(429) + arrLen2.ToString() + Strings.GetString(477),
                                        arrLen2, !um.IsMarked, uh2.IsLongForm, um.IsPseudoEntry, um.HasPathSeparator, um.IsReservedRange,
                                        um.IsUserRange));

                                for (int element = 0; element < arrLen2; element++)
                                    list.Add(new LogixTag(tagName2 + Strings.GetString(429) + element.ToString() + Strings.GetString(477), uh2.Name, 1, 
                                            !um.IsMarked, uh2.IsLongForm, um.IsPseudoEntry, um.HasPathSeparator, um.IsReservedRange, um.IsUserRange));
                            }
                            else
                            {
                                list.Add(new LogixTag(tagName2, uh2.Name, 1,
                                        !um.IsMarked, uh2.IsLongForm, um.IsPseudoEntry, um.HasPathSeparator, um.IsReservedRange, um.IsUserRange));
                            }
                        }
                    }
                }
            }
            else if (tg.IsKindOne)
            {
                // The one-dimensional case: size, or size × 32 for IsSpecialRecord, element
                // entries, each followed by its members.
                UInt32 tgNumElements = tg.size;
                if (uh.IsSpecialRecord)
                    tgNumElements = tg.size * 32;

                LogixTag lt = new LogixTag(tg.Text, uh.Name + Strings.GetString(429) + tgNumElements.ToString() + Strings.GetString(477),
                        (int)tgNumElements,
                        !uh.HasHighBit, uh.IsLongForm, uh.IsPseudoEntry, uh.HasPathSeparator, uh.IsReservedRange, uh.IsUserRange);

                list.Add(lt);

                // Element names take the form text, separator, index, closing separator. Indices
                // run from 0 to the element count minus one.
                for (int i = 0; i < tgNumElements; i++)
                {
                    tagName = tg.Text + Strings.GetString(429) + i.ToString() + Strings.GetString(477);

                    lt = new LogixTag(tagName, uh.Name, 1,
                            !uh.HasHighBit, uh.IsLongForm, uh.IsPseudoEntry, uh.HasPathSeparator, uh.IsReservedRange, uh.IsUserRange);

                    list.Add(lt);


                    foreach (TableEntry um in uh.Blocks)
                    {
                        if (um.IsBlockType)
                            continue;

                        // Members with IsMarked set are left out when hiding structures. Unmarked
                        // members are still listed.
                        if (hideStructures && um.IsMarked)
                            continue;

                        string tagName2 = tagName + Strings.GetString(479) + um.Label;

                        BlockRecord uh2;

                        bool udtFound2;

                        if (!tg.IsNone)
                            udtFound2 = mUdts.TryGetValue(um.TypeCode, out uh2);
                        else
                        {
                            ushort symType = (ushort)(tg.TypeCode & 0xFF);
                            udtFound2 = mUdts.TryGetValue(symType, out uh2);
                        }

                        if (!udtFound2)
                        {
                            RaiseError(new BrowseEventArgs(BrowseEventArgs.Categories.GENERAL, 
                                Strings.GetString(20) + this.Name + 
                                Strings.GetString(57) + tg.Text + Strings.GetString(78) + tg.Flags.ToString(Strings.GetString(109)) + 
                                Strings.GetString(113) + tg.TypeCode.ToString(Strings.GetString(109)) + Strings.GetString(400) + tg.IsFlagged.ToString()));
                            return;
                        }

                        // The recursive expansion appends the marked member's entries right after
                        // this element's earlier members.
                        if (um.IsMarked)
                        {
                            FileRecord st = new FileRecord(tagName2, um.Flags, um.Index, uh2.IsLongForm);
                            AppendNode(ref list, st);
                        }
                        else if (um.CompressionMethod)
                        {
                            int arrLen = um.Index;
                            if (um.IsSpecialRecord)
                                arrLen = arrLen * 32;

                            // The member-array length is narrowed to ushort here as well.
                            ushort arrLen2 = (ushort)arrLen;

                            list.Add(new LogixTag(tagName2, uh2.Name + Strings.GetString(429) + arrLen2.ToString() + Strings.GetString(477),
                                    arrLen2, !um.IsMarked, uh2.IsLongForm, um.IsPseudoEntry, um.HasPathSeparator, um.IsReservedRange,
                                    um.IsUserRange));

                            for (int element = 0; element < arrLen2; element++)
                                list.Add(new LogixTag(tagName2 + Strings.GetString(429) + element.ToString() + Strings.GetString(477), uh2.Name, 1, 
                                        !um.IsMarked, uh2.IsLongForm, um.IsPseudoEntry, um.HasPathSeparator, um.IsReservedRange, um.IsUserRange));
                        }
                        else
                        {
                            list.Add(new LogixTag(tagName2, uh2.Name, 1,
                                    !um.IsMarked, uh2.IsLongForm, um.IsPseudoEntry, um.HasPathSeparator, um.IsReservedRange,
                                    um.IsUserRange));
                        }
                    }
                }
            }
            else
            {
                // A scalar record adds one entry with a count of 1, followed directly by its
                // members.
                list.Add(new LogixTag(tg.Text, uh.Name, 1,
                        !uh.HasHighBit, uh.IsLongForm, uh.IsPseudoEntry, uh.HasPathSeparator, uh.IsReservedRange, uh.IsUserRange));

                foreach (TableEntry um in uh.Blocks)
                {
                    if (um.IsBlockType)
                        continue;

                    // Structure-hiding applies to the members of a scalar record too.
                    if (hideStructures && um.IsMarked)
                        continue;

                    string tagName2 = tg.Text + Strings.GetString(479) + um.Label;

                    BlockRecord uh2;

                    bool udtFound2;

                    if (!tg.IsNone)
                        udtFound2 = mUdts.TryGetValue(um.TypeCode, out uh2);
                    else
                    {
                        ushort symType = (ushort)(tg.TypeCode & 0xFF);
                        udtFound2 = mUdts.TryGetValue(symType, out uh2);
                    }

                    if (!udtFound2)
                    {
                        RaiseError(new BrowseEventArgs(BrowseEventArgs.Categories.GENERAL, 
                            Strings.GetString(20) + this.Name + 
                            Strings.GetString(57) + tg.Text + Strings.GetString(78) + tg.Flags.ToString(Strings.GetString(109)) + 
                            Strings.GetString(113) + tg.TypeCode.ToString(Strings.GetString(109)) + Strings.GetString(400) + tg.IsFlagged.ToString()));
                        return;
                    }

                    if (um.IsMarked)
                    {
                        FileRecord st = new FileRecord(tagName2, um.Flags, um.Index, uh2.IsLongForm);
                        // Recursion goes through the two-argument overload, which is reached only
                        // when hideStructures is false.
                        AppendNode(ref list, st);
                    }
                    else if (um.CompressionMethod)
                    {
                        int arrLen = um.Index;
                        if (um.IsSpecialRecord)
                            arrLen = arrLen * 32;

                        // The member-array length is narrowed to 16 bits before it is used as a
                        // count.
                        ushort arrLen2 = (ushort)arrLen;

                        list.Add(new LogixTag(tagName2, uh2.Name + Strings.GetString(429) + arrLen2.ToString() + Strings.GetString(477),
                                arrLen2, !um.IsMarked, uh2.IsLongForm, um.IsPseudoEntry, um.HasPathSeparator, um.IsReservedRange,
                                um.IsUserRange));

                        for (int element = 0; element < arrLen2; element++)
                            list.Add(new LogixTag(tagName2 + Strings.GetString(429) + element.ToString() + Strings.GetString(477), uh2.Name, 1, 
                                    !um.IsMarked, uh2.IsLongForm, um.IsPseudoEntry, um.HasPathSeparator, um.IsReservedRange, 
                                    um.IsUserRange));
                    }
                    else
                    {
                        list.Add(new LogixTag(tagName2, uh2.Name, 1,
                                !um.IsMarked, uh2.IsLongForm, um.IsPseudoEntry, um.HasPathSeparator, um.IsReservedRange,
                                um.IsUserRange));
                    }
                }
            }

            // Reached after a full expansion. Every error path returns earlier and keeps whatever
            // entries were already appended.
            return;
        }


        /// <summary>
        /// Appends a Tag to the list of Logix Tags.
        /// </summary>
        private void AppendNode(ref List<LogixTag> list, FileRecord tg)
        {
            // Matches the three-argument overload with no hiding: every type and every marked
            // member is expanded. It is the target of the recursive calls and of the
            // seven-argument GetTagsList build.
            BlockRecord uh;

            bool udtFound;

            if (!tg.IsNone)
                udtFound = mUdts.TryGetValue(tg.TypeCode, out uh);
            else
            {
                ushort symType = (ushort)(tg.TypeCode & 0xFF);
                udtFound = mUdts.TryGetValue(symType, out uh);
            }

            // An unknown type adds nothing. The message is built from yet another set of
            // string-table entries, with flags and code formatted using entry 1222.
            if (!udtFound)
            {
                RaiseError(new BrowseEventArgs(BrowseEventArgs.Categories.GENERAL, 
                    Strings.GetString(1891) + this.Name + 
                    Strings.GetString(1196) + tg.Text + Strings.GetString(1201) + tg.Flags.ToString(Strings.GetString(1222)) + 
                    Strings.GetString(1067) + tg.TypeCode.ToString(Strings.GetString(1222)) + Strings.GetString(1077) + tg.IsFlagged.ToString()));
                return;
            }


            // tagName starts as the record text and is overwritten with each element's indexed
            // name as the loops run.
            string tagName = tg.Text;


            // The shape is chosen in the same order as in the other overloads: three, two, one,
            // then scalar.
            if (tg.IsKindThree)
            {
                UInt32 tgNumElements = tg.size;
                if (uh.IsSpecialRecord)
                    tgNumElements = tg.size * 32;

                // The parent count is the product of the three dimensions cast to int, and the
                // label lists all three using separators 1109, 1433 and 1444.
                LogixTag lt = new LogixTag(tg.Text, uh.Name + Strings.GetString(1109) + tg.position.ToString() + 
                        Strings.GetString(1433) + tg.offset.ToString() + Strings.GetString(1433) + tgNumElements.ToString() + Strings.GetString(1444),
                        (int)(tgNumElements * tg.offset * tg.position),
                        !uh.HasHighBit, uh.IsLongForm, uh.IsPseudoEntry, uh.HasPathSeparator, uh.IsReservedRange, uh.IsUserRange);

                list.Add(lt);

                for (int i = 0; i < tg.position; i++)
                {
                    for (int j = 0; j < tg.offset; j++)
                    {
                        for (int k = 0; k < tgNumElements; k++)
                        {
                            tagName = tg.Text + Strings.GetString(1109) + i.ToString() + Strings.GetString(1433) + j.ToString() + Strings.GetString(1433) + k.ToString() + Strings.GetString(1444);

                            lt = new LogixTag(tagName, uh.Name, 1,
                                    !uh.HasHighBit, uh.IsLongForm, uh.IsPseudoEntry, uh.HasPathSeparator, uh.IsReservedRange, uh.IsUserRange);

                            list.Add(lt);


                            // Every element is followed by its full member list, so the list grows
                            // with elements multiplied by members.
                            foreach (TableEntry um in uh.Blocks)
                            {
                                if (um.IsBlockType)
                                    continue;

                                string tagName2 = tagName + Strings.GetString(1465) + um.Label;

                                BlockRecord uh2;

                                bool udtFound2;

                                if (!tg.IsNone)
                                    udtFound2 = mUdts.TryGetValue(um.TypeCode, out uh2);
                                else
                                {
                                    ushort symType = (ushort)(tg.TypeCode & 0xFF);
                                    udtFound2 = mUdts.TryGetValue(symType, out uh2);
                                }

                                if (!udtFound2)
                                {
                                    RaiseError(new BrowseEventArgs(BrowseEventArgs.Categories.GENERAL, 
                                        Strings.GetString(1891) + this.Name + 
                                        Strings.GetString(1196) + tg.Text + Strings.GetString(1201) + tg.Flags.ToString(Strings.GetString(1222)) + 
                                        Strings.GetString(1067) + tg.TypeCode.ToString(Strings.GetString(1222)) + Strings.GetString(1077) + tg.IsFlagged.ToString()));
                                    return;
                                }

                                // A marked member recurses into this same overload, so nested
                                // structures are expanded to any depth that the type table
                                // describes.
                                if (um.IsMarked)
                                {
                                    FileRecord st = new FileRecord(tagName2, um.Flags, um.Index, uh2.IsLongForm);
                                    AppendNode(ref list, st);
                                }
                                else if (um.CompressionMethod)
                                {
                                    int arrLen = um.Index;
                                    if (um.IsSpecialRecord)
                                        arrLen = arrLen * 32;

                                    // The member-array length is narrowed to ushort, so lengths
                                    // above 65535 wrap around.
                                    ushort arrLen2 = (ushort)arrLen;

                                    list.Add(new LogixTag(tagName2, uh2.Name + Strings.GetString(1109) + arrLen2.ToString() + Strings.GetString(1444),
                                            arrLen2, !um.IsMarked, uh2.IsLongForm, um.IsPseudoEntry, um.HasPathSeparator, um.IsReservedRange,
                                            um.IsUserRange));

                                    for (int element = 0; element < arrLen2; element++)
                                        list.Add(new LogixTag(tagName2 + Strings.GetString(1109) + element.ToString() + Strings.GetString(1444), uh2.Name, 1, 
                                                !um.IsMarked, uh2.IsLongForm, um.IsPseudoEntry, um.HasPathSeparator, um.IsReservedRange, um.IsUserRange));
                                }
                                else
                                {
                                    list.Add(new LogixTag(tagName2, uh2.Name, 1,
                                            !um.IsMarked, uh2.IsLongForm, um.IsPseudoEntry, um.HasPathSeparator, um.IsReservedRange,
                                            um.IsUserRange));
                                }
                            }
                        }
                    }
                }
            }
            else if (tg.IsKindTwo)
            {
                // The two-dimensional case: the count is offset × inner count, and the element
                // entries follow in row order.
                UInt32 tgNumElements = tg.size;
                if (uh.IsSpecialRecord)
                    tgNumElements = tg.size * 32;

                LogixTag lt = new LogixTag(tg.Text, uh.Name + Strings.GetString(1109) + tg.offset.ToString() + 
                        Strings.GetString(1433) + tgNumElements.ToString() + Strings.GetString(1444),
                        (int)(tgNumElements * tg.offset),
                        !uh.HasHighBit, uh.IsLongForm, uh.IsPseudoEntry, uh.HasPathSeparator, uh.IsReservedRange, uh.IsUserRange);

                list.Add(lt);

                for (int i = 0; i < tg.offset; i++)
                {
                    for (int j = 0; j < tgNumElements; j++)
                    {
                        tagName = tg.Text + Strings.GetString(1109) + i.ToString() + Strings.GetString(1433) + j.ToString() + Strings.GetString(1444);

                        lt = new LogixTag(tagName, uh.Name, 1,
                                !uh.HasHighBit, uh.IsLongForm, uh.IsPseudoEntry, uh.HasPathSeparator, uh.IsReservedRange, uh.IsUserRange);

                        list.Add(lt);


                        // Member expansion for each two-dimensional element follows the same rules
                        // as the three-dimensional case.
                        foreach (TableEntry um in uh.Blocks)
                        {
                            if (um.IsBlockType)
                                continue;

                            string tagName2 = tagName + Strings.GetString(1465) + um.Label;

                            BlockRecord uh2;

                            bool udtFound2;

                            if (!tg.IsNone)
                                udtFound2 = mUdts.TryGetValue(um.TypeCode, out uh2);
                            else
                            {
                                ushort symType = (ushort)(tg.TypeCode & 0xFF);
                                udtFound2 = mUdts.TryGetValue(symType, out uh2);
                            }

                            if (!udtFound2)
                            {
                                RaiseError(new BrowseEventArgs(BrowseEventArgs.Categories.GENERAL, 
                                    Strings.GetString(1891) + this.Name + 
                                    Strings.GetString(1196) + tg.Text + Strings.GetString(1201) + tg.Flags.ToString(Strings.GetString(1222)) + 
                                    Strings.GetString(1067) + tg.TypeCode.ToString(Strings.GetString(1222)) + Strings.GetString(1077) + tg.IsFlagged.ToString()));
                                return;
                            }

                            // A marked member recurses without any hiding option.
                            if (um.IsMarked)
                            {
                                FileRecord st = new FileRecord(tagName2, um.Flags, um.Index, uh2.IsLongForm);
                                AppendNode(ref list, st);
                            }
                            else if (um.CompressionMethod)
                            {
                                int arrLen = um.Index;
                                if (um.IsSpecialRecord)
                                    arrLen = arrLen * 32;

                                ushort arrLen2 = (ushort)arrLen;

                                list.Add(new LogixTag(tagName2, uh2.Name + Strings.GetString(1109) + arrLen2.ToString() + Strings.GetString(1444),
                                        arrLen2, !um.IsMarked, uh2.IsLongForm, um.IsPseudoEntry, um.HasPathSeparator, um.IsReservedRange,
                                        um.IsUserRange));

                                for (int element = 0; element < arrLen2; element++)
                                    list.Add(new LogixTag(tagName2 + Strings.GetString(1109) + element.ToString() + Strings.GetString(1444), uh2.Name, 1, 
                                        !um.IsMarked, uh2.IsLongForm, um.IsPseudoEntry, um.HasPathSeparator, um.IsReservedRange, um.IsUserRange));
                            }
                            else
                            {
                                list.Add(new LogixTag(tagName2, uh2.Name, 1,
                                        !um.IsMarked, uh2.IsLongForm, um.IsPseudoEntry, um.HasPathSeparator, um.IsReservedRange,
                                        um.IsUserRange));
                            }
                        }
                    }
                }
            }
            else if (tg.IsKindOne)
            {
                // The one-dimensional case: IsSpecialRecord multiplies size by 32, so a size of 1
                // gives 32 element entries.
                UInt32 tgNumElements = tg.size;
                if (uh.IsSpecialRecord)
                    tgNumElements = tg.size * 32;

                LogixTag lt = new LogixTag(tg.Text, uh.Name + Strings.GetString(1109) + tgNumElements.ToString() + Strings.GetString(1444),
                        (int)tgNumElements,
                        !uh.HasHighBit, uh.IsLongForm, uh.IsPseudoEntry, uh.HasPathSeparator, uh.IsReservedRange, uh.IsUserRange);

                list.Add(lt);

                for (int i = 0; i < tgNumElements; i++)
                {
                    tagName = tg.Text + Strings.GetString(1109) + i.ToString() + Strings.GetString(1444);

                    lt = new LogixTag(tagName, uh.Name, 1,
                            !uh.HasHighBit, uh.IsLongForm, uh.IsPseudoEntry, uh.HasPathSeparator, uh.IsReservedRange, uh.IsUserRange);

                    list.Add(lt);


                    // Each element's members are appended straight after that element's entry.
                    foreach (TableEntry um in uh.Blocks)
                    {
                        if (um.IsBlockType)
                            continue;

                        string tagName2 = tagName + Strings.GetString(1465) + um.Label;

                        BlockRecord uh2;

                        bool udtFound2;

                        if (!tg.IsNone)
                            udtFound2 = mUdts.TryGetValue(um.TypeCode, out uh2);
                        else
                        {
                            ushort symType = (ushort)(tg.TypeCode & 0xFF);
                            udtFound2 = mUdts.TryGetValue(symType, out uh2);
                        }

                        if (!udtFound2)
                        {
                            RaiseError(new BrowseEventArgs(BrowseEventArgs.Categories.GENERAL, 
                                Strings.GetString(1891) + this.Name + 
                                Strings.GetString(1196) + tg.Text + Strings.GetString(1201) + tg.Flags.ToString(Strings.GetString(1222)) + 
                                Strings.GetString(1067) + tg.TypeCode.ToString(Strings.GetString(1222)) + Strings.GetString(1077) + tg.IsFlagged.ToString()));
                            return;
                        }

                        // Marked members are expanded recursively, and their entries are placed
                        // straight after this point.
                        if (um.IsMarked)
                        {
                            FileRecord st = new FileRecord(tagName2, um.Flags, um.Index, uh2.IsLongForm);
                            AppendNode(ref list, st);
                        }
                        else if (um.CompressionMethod)
                        {
                            int arrLen = um.Index;
                            if (um.IsSpecialRecord)
                                arrLen = arrLen * 32;

                            ushort arrLen2 = (ushort)arrLen;

                            list.Add(new LogixTag(tagName2, uh2.Name + Strings.GetString(1109) + arrLen2.ToString() + Strings.GetString(1444),
                                    arrLen2, !um.IsMarked, uh2.IsLongForm, um.IsPseudoEntry, um.HasPathSeparator, um.IsReservedRange,
                                    um.IsUserRange));

                            for (int element = 0; element < arrLen2; element++)
                                list.Add(new LogixTag(tagName2 + Strings.GetString(1109) + element.ToString() + Strings.GetString(1444), uh2.Name, 1, 
                                        !um.IsMarked, uh2.IsLongForm, um.IsPseudoEntry, um.HasPathSeparator, um.IsReservedRange, um.IsUserRange));
                        }
                        else
                        {
                            list.Add(new LogixTag(tagName2, uh2.Name, 1,
                                    !um.IsMarked, uh2.IsLongForm, um.IsPseudoEntry, um.HasPathSeparator, um.IsReservedRange, 
                                    um.IsUserRange));
                        }
                    }
                }
            }
            else
            {
                // A scalar record: one entry for the record, then one entry per member, named with
                // the member separator 1465.
                list.Add(new LogixTag(tg.Text, uh.Name, 1,
                        !uh.HasHighBit, uh.IsLongForm, uh.IsPseudoEntry, uh.HasPathSeparator, uh.IsReservedRange, uh.IsUserRange));

                // Block-type entries are skipped. Every other member adds at least one entry.
                foreach (TableEntry um in uh.Blocks)
                {
                    if (um.IsBlockType)
                        continue;

                    string tagName2 = tg.Text + Strings.GetString(1465) + um.Label;

                    BlockRecord uh2;

                    bool udtFound2;

                    if (!tg.IsNone)
                        udtFound2 = mUdts.TryGetValue(um.TypeCode, out uh2);
                    else
                    {
                        ushort symType = (ushort)(tg.TypeCode & 0xFF);
                        udtFound2 = mUdts.TryGetValue(symType, out uh2);
                    }

                    if (!udtFound2)
                    {
                        RaiseError(new BrowseEventArgs(BrowseEventArgs.Categories.GENERAL, 
                            Strings.GetString(1891) + this.Name + 
                            Strings.GetString(1196) + tg.Text + Strings.GetString(1201) + tg.Flags.ToString(Strings.GetString(1222)) + 
                            Strings.GetString(1067) + tg.TypeCode.ToString(Strings.GetString(1222)) + Strings.GetString(1077) + tg.IsFlagged.ToString()));
                        return;
                    }

                    // A marked member of a scalar record is expanded recursively into the same
                    // list.
                    if (um.IsMarked)
                    {
                        FileRecord st = new FileRecord(tagName2, um.Flags, um.Index, uh2.IsLongForm);
                        AppendNode(ref list, st);
                    }
                    else if (um.CompressionMethod)
                    {
                        int arrLen = um.Index;
                        if (um.IsSpecialRecord)
                            arrLen = arrLen * 32;

                        ushort arrLen2 = (ushort)arrLen;

                        list.Add(new LogixTag(tagName2, uh2.Name + Strings.GetString(1109) + arrLen2.ToString() + Strings.GetString(1444),
                                arrLen2, !um.IsMarked, uh2.IsLongForm, um.IsPseudoEntry, um.HasPathSeparator, um.IsReservedRange,
                                um.IsUserRange));

                        for (int element = 0; element < arrLen2; element++)
                            list.Add(new LogixTag(tagName2 + Strings.GetString(1109) + element.ToString() + Strings.GetString(1444), uh2.Name, 1, 
                                    !um.IsMarked, uh2.IsLongForm, um.IsPseudoEntry, um.HasPathSeparator, um.IsReservedRange, um.IsUserRange));
                    }
                    else
                    {
                        list.Add(new LogixTag(tagName2, uh2.Name, 1,
                                !um.IsMarked, uh2.IsLongForm, um.IsPseudoEntry, um.HasPathSeparator, um.IsReservedRange, um.IsUserRange));
                    }
                }
            }

            // Reached after a full expansion. Error exits return earlier and leave the entries
            // already appended in the list.
            return;
        }

        /// <summary>
        /// Copies the given dictionary into a new one, so later changes to the caller's dictionary
        /// do not reach the lookups. It must be called before either view is built.
        /// </summary>
        internal void SetDataTypes(Dictionary<ushort, BlockRecord> udt)
        {
            // Replacing the table does not mark the views stale. ResetCache must be called as well
            // for the cached list and tree to reflect the new types.
            mUdts = new Dictionary<ushort, BlockRecord>(udt);
        }



        #region Events
        /// <summary>
        /// Tells each subscriber in turn about a resolution failure. It does nothing when there are
        /// no subscribers.
        /// </summary>
        internal void RaiseError(BrowseEventArgs e)
        {
            // Returning early keeps GetInvocationList from being called on a null delegate.
            if (mErrorEvent == null)
                return;

            // Works on a snapshot of the subscribers, so handlers added or removed during dispatch
            // do not affect this round.
            Delegate[] listeners = mErrorEvent.GetInvocationList();

            foreach (Delegate d in listeners)
            {
                // Each handler gets this program as the sender. It is called on its own, so one
                // failing handler does not stop the ones after it.
                MyDynamicInvoke(d, new object[] { this, e });
            }
        }

        /// <summary>
        /// Calls one handler. If the handler's target is an ISynchronizeInvoke that needs
        /// marshalling, the call is posted to that target's thread without waiting. Otherwise it
        /// runs at once on the calling thread.
        /// </summary>
        private void MyDynamicInvoke(Delegate d, params object[] o)
        {
            if (d == null)
                return;
            // Static handlers and handlers on objects that are not ISynchronizeInvoke produce null
            // here and take the direct path.
            ISynchronizeInvoke s = d.Target as ISynchronizeInvoke;
            // InvokeRequired is true when the caller is not on the thread that owns the target, so
            // the call is routed through BeginInvoke.
            if (s != null && s.InvokeRequired)
            {
                try
                {
                    // BeginInvoke returns before the handler runs. AppendNode carries on, or
                    // returns, without waiting for it.
                    s.BeginInvoke(d, o);
                }
                catch (Exception)
                {
                }
            }
            else
            {
                // The direct path runs the handler synchronously through DynamicInvoke, which
                // wraps any exception the handler throws.
                try
                {
                    // Any exception from the handler is caught and discarded, so a failing
                    // subscriber never interrupts the tag build.
                    d.DynamicInvoke(o);
                }
                catch (Exception)
                {
                }
            }
        }


        /// <summary>
        /// Public accessors that forward to the private event field, which keeps the invocation
        /// list available to RaiseError.
        /// </summary>
        [Description("Event to indicate that item data has changed")]
        public event ErrorEventHandler Error { add { mErrorEvent += value; } remove { mErrorEvent -= value; } }
        /// <summary>
        /// Backing field that RaiseError reads. It is null until the first subscription.
        /// </summary>
        private event ErrorEventHandler mErrorEvent = null;
        /// <summary>
        /// The handler type receives the sending program and the event arguments that describe the
        /// failure.
        /// </summary>
        public delegate void ErrorEventHandler(object sender, BrowseEventArgs e);

        #endregion
    }

}
