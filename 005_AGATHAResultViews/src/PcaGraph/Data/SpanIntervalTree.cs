using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace AGATHA_ResultViews.PcaGraph.Data
{
    //A node in an interval tree; contains a median along with
    //spans that overlap that median with references to spans that fall
    //left or right of the median
    public class SpanNode<S> : IEnumerable<S> where S : ISpan
    {
        private int medianPoint;
        private SpanNode<S> leftNode, rightNode;
        private IList<S> centerSpanList;
        private int size;

        //Constructor: Build the node by providing a list of spans
        public SpanNode(IEnumerable<S> list)
        {
            // size counts this node and all descendants, since the whole list is passed in before
            // splitting.
            size = list.Count();
            centerSpanList = new List<S>();

            var leftSpanList = new List<S>();
            var rightSpanList = new List<S>();

            if (list.Any())
            {
                //get the center point of the span endings
                medianPoint = findMedianOfEndpoints(list);

                foreach (var item in list)
                {
                    // A span touching the median on either end counts as straddling and stays in
                    // the center list.
                    if (item.Max < medianPoint)
                    {
                        leftSpanList.Add(item);
                    }
                    else if (item.Min > medianPoint)
                    {
                        rightSpanList.Add(item);
                    }
                    else
                    {
                        //if the span containes the median put it in its center list
                        centerSpanList.Add(item);
                    }
                }
            }
            else
            {
                //if list is empty then set the median to be zero
                medianPoint = 0;
            }


            // Recursion ends because each child receives strictly fewer spans than its parent
            // whenever the center list is non-empty.
            if (leftSpanList.Any())
            {
                leftNode = new SpanNode<S>(leftSpanList);
            }
            else
            {
                leftNode = null;
            }

            if (rightSpanList.Any())
            {
                rightNode = new SpanNode<S>(rightSpanList);
            }
            else
            {
                rightNode = null;
            }
        }

        //find the mid point of the left and right span's endings
        private int findMedianOfEndpoints(IEnumerable<S> list)
        {
            // Both endpoints of every span go into the pool, so the count is always even and at
            // least 2 when the list is non-empty.
            var ends = new List<int>();
            foreach (var item in list)
            {
                ends.Add(item.Min);
                ends.Add(item.Max);
            }

            ends.Sort();

            // With an even count, the two middle values are averaged; e.g. ends 1,4,6,9 give 4 +
            // (6-4)/2 = 5. The difference form avoids int overflow from adding two large values.
            int midPoint = ends.Count() / 2;
            int value1 = ends[midPoint - 1];
            int value2 = ends[midPoint];

            //calculate the median
            return value1 + (value2 - value1) / 2;

        }

        //Return the size of the list in this node and all its sub nodes
        public int Count
        {
            get { return size; }
        }

        //Return true if the list in this node and all its sub nodes is empty
        public bool IsEmpty()
        {
            return size == 0;
        }

        //Return true if the given span is contained within this node's span list or 
        //subnode's span list
        public bool ContainsSpan(S span)
        {
            // Uses the span's own range as the query, so a span is found only if the overlap test
            // reports it overlapping itself.
            return GetSpans(span).Contains(span);
        }

        //Grab all spans that overlaps with the given location with stabbing query algorithm
        public IList<S> GetSpans(int location)
        {
            IList<S> list = new List<S>();
            GetSpans(location, list);
            return list;
        }

        //Helper recursive function for searching for spans overlap with a location.
        private void GetSpans(int location, IList<S> list)
        {
            //Check the spans that overlap with this node
            //Add them all if they also overlap with the query location
            foreach (var item in centerSpanList)
            {
                if (item.IsOverlapPoint(location))
                {
                    list.Add(item);
                }
            }
            
            //if the location is on the left side of the median then recurse into its left node
            if (location < medianPoint && leftNode != null)
            {
                leftNode.GetSpans(location, list);
            }
            else if (location > medianPoint && rightNode != null)
            {
                //if the location is on the right side of the median then recurse into its right node
                rightNode.GetSpans(location, list);
            }
        }

        //Return a list of spans overlapping the given span
        public IList<S> GetSpans(ISpan target)
        {
            IList<S> list = new List<S>();
            GetSpans(target.Min, target.Max, list);
            return list;
        }

        //Returns a list of spans that overlap the target Range.
        public IList<S> GetSpans(int min, int max)
        {
            IList<S> list = new List<S>();
            GetSpans(min, max, list);
            return list;
        }

        //Helper function for searching for spans overlap with another spans.
        private void GetSpans(int min, int max, IList<S> list)
        {
            //Check the spans that overlap with this node
            //Add them all if they also overlap with the query location
            foreach (var item in centerSpanList)
            {
                if (item.IsOverlapMinMax(min, max))
                {
                    list.Add(item);
                }
            }

            //if the target min is on the left side of the median then recurse into its left node
            if (min < medianPoint && leftNode != null)
            {
                leftNode.GetSpans(min, max, list);
            }

            //if the target max is on the right side of the median then recurse into its right node
            if (max > medianPoint && rightNode != null)
            {
                rightNode.GetSpans(min, max, list);
            }
        }

        //Return the number of spans that overlap the given min max span
        public long CountSpans(int min, int max)
        {
            // long lets the count exceed int range on very large trees.
            long counter = 0;

            //count the spans that overlap with the node's median
            foreach (var item in centerSpanList)
            {
                if (item.IsOverlapMinMax(min, max))
                {
                    ++counter;
                }
            }

            //look into sub nodes to add their spans to the counter
            if(min < medianPoint && leftNode != null)
            {
                counter += leftNode.CountSpans(min, max);
            }

            if (max > medianPoint && rightNode != null)
            {
                counter += rightNode.CountSpans(min, max);
            }

            return counter;
        }

        //Return true if there is a span overlapping the given span
        public bool HasIntersectingSpan(int min, int max)
        {
            //if any span overlapping the node's median returns true
            foreach (var item in centerSpanList)
            {
                if (item.IsOverlapMinMax(min, max))
                {
                    return true;
                }
            }

            //if the target's min if small than the median then recurse into the left node
            if (min < medianPoint && leftNode != null &&
                leftNode.HasIntersectingSpan(min, max))
            {
                return true;
            }


            //if there is right node and there is an overlap with the right node
            //return true
            if (max > medianPoint && rightNode != null
                && rightNode.HasIntersectingSpan(min, max))
            {
                return true;
            }

            return false;
        }

        //Return the center point of the span
        public int CenterPoint
        {
            get { return medianPoint; }
        }

        //Return the left node of this node
        public SpanNode<S> Left
        {
            get { return leftNode; }
        }

        //Return the right node of the node
        public SpanNode<S> Right
        {
            get { return rightNode; }
        }

        //Return the string representation of the node
        public override String ToString()
        {
            var buf = new StringBuilder("[");
            buf.Append(GetType().Name).Append(" medianPoint=");
            buf.Append(medianPoint).Append(", centerSpanListSize=").Append(centerSpanList.Count()).Append("]");
            return buf.ToString();
        }

        //Return the enumerator that enumerates the spans of a node and its sub nodes
        public IEnumerator<S> GetEnumerator()
        {
            // Enumeration is in-order: left subtree, center, right subtree, so spans come out
            // roughly by position.
            if(leftNode == null)
            {
                if(rightNode == null)
                {
                    return centerSpanList.GetEnumerator();
                }
                else
                {
                    return centerSpanList.Concat(rightNode).GetEnumerator();
                }
            }
            else
            {
                if(rightNode == null)
                {
                    return leftNode.Concat(centerSpanList).GetEnumerator();
                }
                else
                {
                    return leftNode.Concat(centerSpanList).Concat(rightNode).GetEnumerator();
                }
            }

        }

        //Return the enumerator that enumerates the spans of a node and its sub notes
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    //A class that implements interface Interval Tree based on a simple data structure, Span Node
    public class SpanIntervalTree<S> : IEnumerable<S> where S : ISpan
    {
        /// <summary>
        /// Invariant: exactly one of spanList and head is authoritative; a non-null spanList means
        /// head is stale.
        /// </summary>
        private IList<S> spanList; //pending spans; set to null once the interval tree is built
        private SpanNode<S> head; //the head or root node of the interval tree
        private int size;

        //Constructor: Build an empty tree
        public SpanIntervalTree()
        {
            size = 0;
            head = null;
            spanList = new List<S>();
        }

        //Constructor: Build the nodes using the items in the span list
        public SpanIntervalTree(IEnumerable<S> spanList)
        {
            // spanList stays null here, so the tree counts as already built.
            size = spanList.Count();
            head = new SpanNode<S>(spanList);
        }

        //Return the root node of the tree
        public SpanNode<S> Head
        {
            get
            {
                Build();
                return head;
            }
        }

        //Return true if the tree or one of the nodes in the tree contains the span
        public bool ContainsSpan(S span)
        {
            this.Build();
            // Build guarantees head is non-null, so queries on an empty tree reach an empty node
            // rather than null.
            return head.ContainsSpan(span);
        }

        //Count the number of spans that overlap the given range by recursively
        //calling the sub methods of each node
        public long CountSpans(int min, int max)
        {
            this.Build();
            return head.CountSpans(min, max);
        }

        //Return a list of spans overlapping the given point
        //See more details for stabbing queries: http://knowledge.usask.ca/articles/CS/3_1_8.html
        public IList<S> GetSpans(int point)
        {
            this.Build();
            return head.GetSpans(point);
        }

        //Return a list of spans overlapping the given min, max range
        public IList<S> GetSpans(int min, int max)
        {
            this.Build();
            return head.GetSpans(min, max);
        }

        public IList<S> GetSpans(S span)
        {
            this.Build();
            return head.GetSpans(span);
        }

        public bool HasIntersectingSpan(S span)
        {
            this.Build();
            return head.HasIntersectingSpan(span.Min, span.Max);
        }

        public void AddSpan(S span)
        {
            // The first add after a build flattens the current tree back into a pending list, then
            // drops the tree.
            if (spanList == null)
            {
                spanList = new List<S>(size + 1);
                foreach (var item in head)
                {
                    spanList.Add(item);
                }

                head = null;
            }

            spanList.Add(span);
        }

        public int Size
        {
            get
            {
                this.Build();
                return size;
            }
        }

        public bool IsEmpty()
        {
            this.Build();
            return (size == 0);
        }

        /// <summary>
        /// Forces a rebuild on the next query, for when stored spans were changed in place.
        /// </summary>
        public void Invalidate()
        {
            if (spanList == null)
            {
                spanList = new List<S>();
                foreach (var item in head) spanList.Add(item);
                head = null;
            }
        }


        public void Build()
        {
            if (spanList != null)
            {
                // Each rebuild is a full reconstruction from all spans, so frequent add-then-query
                // cycles rebuild every time.
                head = new SpanNode<S>(spanList);
                size = spanList.Count;
                spanList = null;
            }
        }

        public override String ToString()
        {
            this.Build();
            return NodeString(head, 0, ' ');
        }

        private String NodeString(SpanNode<S> node, int level, char c)
        {
            if (node == null)
            {
                return "";
            }

            StringBuilder buf = new StringBuilder();
            for (int i = 0; i < level; i++)
            {
                buf.Append(" ");
            }

            buf.Append(c).Append(node).Append("\n");
            buf.Append(NodeString(node.Left, level + 1, 'L'));
            buf.Append(NodeString(node.Right, level + 1, 'R'));
            return buf.ToString();
        }

        public IEnumerator<S> GetEnumerator()
        {
            this.Build();
            return head.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
