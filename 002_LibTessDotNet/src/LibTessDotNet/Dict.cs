/*
 * A sorted, circular, doubly linked list with a sentinel head whose null key marks both ends,
 * ordered by the supplied leq delegate. Since null marks the sentinel, stored keys must not be
 * null. Insert searches backward from a given node and Find searches forward from the head.
 */
namespace LibTessDotNet
{
    public class Dict<TValue> where TValue : class
    {
        public delegate bool LessOrEqual(TValue lhs, TValue rhs);

        public class Node
        {
            internal TValue _key;
            internal Node _next;
            internal Node _prev;

            public TValue Key
            {
                get { return _key; }
            }

            public Node Prev
            {
                get { return _prev; }
            }

            public Node Next
            {
                get { return _next; }
            }
        }

        private LessOrEqual _leq;
        private Node _head;

        public Dict(LessOrEqual leq)
        {
            _leq = leq;
            _head = new Node();
            _head._prev = _head;
            _head._next = _head;
        }

        public Node Insert(TValue key)
        {
            return InsertBefore(_head, key);
        }

        /// <summary>
        /// Walks backward from node to the first key that is less than or equal to the new key, or
        /// to the sentinel, and links the new node after it. An equal key inserted from the head
        /// goes after existing equal keys.
        /// </summary>
        public Node InsertBefore(Node node, TValue key)
        {
            do
            {
                node = node._prev;
            } while (node._key != null && !_leq(node._key, key));

            var newNode = new Node { _key = key };
            newNode._next = node._next;
            node._next._prev = newNode;
            newNode._prev = node;
            node._next = newNode;
            return newNode;
        }

        /// <summary>
        /// Returns the first node whose key satisfies leq(key, node key), or the sentinel, whose
        /// Key is null, when none does.
        /// </summary>
        public Node Find(TValue key)
        {
            Node node = _head;
            do
            {
                node = node._next;
            } while (node._key != null && !_leq(key, node._key));
            return node;
        }

        public Node Min()
        {
            // On an empty list this returns the sentinel itself.
            return _head._next;
        }

        /// <summary>
        /// Unlinks the node from its neighbours but leaves the node's own links in place.
        /// </summary>
        public void Remove(Node node) {
			node._next._prev = node._prev;
            node._prev._next = node._next;
        }
    }
}
