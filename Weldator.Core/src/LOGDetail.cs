/*
 * Builds a tree of name/value nodes in which the indexer reaches the newest branch at a given
 * depth. Reading at depth N walks down N levels, always taking the last child and creating an
 * empty node where a level has none. Assigning at depth N walks N-1 levels the same way and
 * appends the assigned node as the last child there, so a read at depth N right after that returns
 * it.
 */
using System;
using System.Collections.Generic;

namespace Weldator.Core
{
    public class LOGDetail
    {
        public String Name { get; set; }
        public String Value { get; set; }
        public List<LOGDetail> Items { get; set; }
        /// <summary>
        /// Deep 0 or less returns this node; reading Deep 2 on a node with null Items gives it one
        /// empty child, gives that child one empty child and returns the grandchild.
        /// </summary>
        internal LOGDetail this[Int32 Deep] {
            get {
                Int32 i = 0;
                var item = this;
                Int32 l;
                while (i < Deep) {
                    if (item.Items != null) {
                        l = item.Items.Count - 1;
                        if (l<0) {
                            var child = new LOGDetail();
                            item.Items.Add(child);
                            item = child;
                        }
                        else {
                            item = item.Items[l];
                        }
                    }
                    else {
                        var child = new LOGDetail();
                        item.Items = new List<LOGDetail>();
                        item.Items.Add(child);
                        item = child;
                    }
                    i++;
                }
                return item;
            }
            set {
                Int32 i = 0;
                var item = this;
                Int32 l;
                // Stops one level short; with Deep 1 or less the loop is skipped and value joins
                // this node's own Items.
                while (i < Deep-1) {
                    if (item.Items != null) {
                        l = item.Items.Count - 1;
                        if (l < 0) {
                            var child = new LOGDetail();
                            item.Items.Add(child);
                            item = child;
                        }
                        else {
                            item = item.Items[l];
                        }
                    }
                    else {
                        var child = new LOGDetail();
                        item.Items = new List<LOGDetail>();
                        item.Items.Add(child);
                        item = child;
                    }
                    i++;
                }
                if (item.Items == null) {
                    item.Items = new List<LOGDetail>();
                }
                item.Items.Add(value);
            }
        }
    }
}
