using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Zalvedor.Core.Geo.SpatialIndexing;

/// <summary>
/// An R-tree of spatial data: every node holds at most entriesPerNode children and the envelope
/// that covers them, and all leaves are at the same depth.
/// </summary>
/// <typeparam name="T">The type of entry stored in the tree</typeparam>
public class GenericRTree<T> where T : ISpatialData
{
    private const int DefaultEntriesPerNode = 16;

    private readonly int _maxEntries;
    private readonly int _minEntries;
    private readonly IEqualityComparer<T> _comparer;
    private Node _root = new Node(isLeaf: true);

    public GenericRTree(int entriesPerNode)
        : this(entriesPerNode, EqualityComparer<T>.Default)
    {
    }

    /// <param name="comparer">Matches the entry to remove on <see cref="Delete"/></param>
    public GenericRTree(IEqualityComparer<T> comparer)
        : this(DefaultEntriesPerNode, comparer)
    {
    }

    private GenericRTree(int entriesPerNode, IEqualityComparer<T> comparer)
    {
        _maxEntries = Math.Max(4, entriesPerNode);
        // A split leaves at least 40% of the maximum in each half.
        _minEntries = Math.Max(2, (int)Math.Ceiling(_maxEntries * 0.4));
        _comparer = comparer;
    }

    public int Count { get; private set; }

    public void Clear()
    {
        _root = new Node(isLeaf: true);
        Count = 0;
    }

    /// <summary>
    /// Returns the entries whose envelopes intersect the given one (touching edges included).
    /// </summary>
    public IEnumerable<T> Search(in Envelope envelope) => Search(envelope, _root);

    private static IEnumerable<T> Search(Envelope envelope, Node root)
    {
        if (!root.Envelope.Intersects(in envelope)) yield break;

        var stack = new Stack<Node>();
        stack.Push(root);
        while (stack.TryPop(out var node))
        {
            if (node.IsLeaf)
            {
                foreach (var entry in node.Entries!)
                    if (envelope.Intersects(entry.Envelope)) yield return entry;
            }
            else
            {
                foreach (var child in node.Children!)
                    if (envelope.Intersects(in child.Envelope)) stack.Push(child);
            }
        }
    }

    public void Insert(in T item)
    {
        var envelope = item.Envelope;

        // Descend along the children needing least enlargement, widening each node on the way.
        var path = new List<Node>();
        var node = _root;
        while (true)
        {
            node.Envelope = node.Envelope.Extend(in envelope);
            path.Add(node);
            if (node.IsLeaf) break;
            node = ChooseSubtree(node.Children!, in envelope);
        }

        node.Entries!.Add(item);
        Count++;

        // Split overflowing nodes bottom-up.
        for (int level = path.Count - 1; level >= 0 && path[level].Count > _maxEntries; level--)
        {
            var sibling = Split(path[level]);
            if (level == 0)
            {
                var root = new Node(isLeaf: false);
                root.Children!.Add(path[0]);
                root.Children.Add(sibling);
                root.UpdateEnvelope();
                _root = root;
            }
            else
            {
                path[level - 1].Children!.Add(sibling);
            }
        }
    }

    private static Node ChooseSubtree(List<Node> children, in Envelope envelope)
    {
        Node best = children[0];
        double bestEnlargement = double.PositiveInfinity;
        double bestArea = double.PositiveInfinity;
        foreach (var child in children)
        {
            double area = child.Envelope.Area;
            double enlargement = child.Envelope.Extend(in envelope).Area - area;
            if (enlargement < bestEnlargement || (enlargement == bestEnlargement && area < bestArea))
            {
                best = child;
                bestEnlargement = enlargement;
                bestArea = area;
            }
        }

        return best;
    }

    /// <summary>
    /// Moves the upper part of an overflowing node's children into a new sibling, which is returned.
    /// </summary>
    private Node Split(Node node)
    {
        var sibling = new Node(node.IsLeaf);
        if (node.IsLeaf)
        {
            int at = ChooseSplitIndex(node.Entries!, static e => e.Envelope);
            sibling.Entries!.AddRange(node.Entries!.GetRange(at, node.Entries.Count - at));
            node.Entries.RemoveRange(at, node.Entries.Count - at);
        }
        else
        {
            int at = ChooseSplitIndex(node.Children!, static n => n.Envelope);
            sibling.Children!.AddRange(node.Children!.GetRange(at, node.Children.Count - at));
            node.Children.RemoveRange(at, node.Children.Count - at);
        }

        node.UpdateEnvelope();
        sibling.UpdateEnvelope();
        return sibling;
    }

    /// <summary>
    /// Sorts the items along the axis whose distributions have the smallest total margin and
    /// returns the index that splits them with least overlap (then least area).
    /// </summary>
    private int ChooseSplitIndex<TItem>(List<TItem> items, Func<TItem, Envelope> envelopeOf)
    {
        Comparison<TItem> byX = (a, b) => envelopeOf(a).X1.CompareTo(envelopeOf(b).X1);
        Comparison<TItem> byY = (a, b) => envelopeOf(a).Y1.CompareTo(envelopeOf(b).Y1);

        items.Sort(byX);
        double xMargins = MarginSum(items, envelopeOf);
        items.Sort(byY);
        double yMargins = MarginSum(items, envelopeOf);
        if (xMargins < yMargins) items.Sort(byX);

        int bestIndex = items.Count - _minEntries;
        double bestOverlap = double.PositiveInfinity;
        double bestArea = double.PositiveInfinity;
        for (int i = _minEntries; i <= items.Count - _minEntries; i++)
        {
            var left = Bounds(items, 0, i, envelopeOf);
            var right = Bounds(items, i, items.Count, envelopeOf);
            double overlap = left.IntersectionArea(in right);
            double area = left.Area + right.Area;
            if (overlap < bestOverlap || (overlap == bestOverlap && area < bestArea))
            {
                bestIndex = i;
                bestOverlap = overlap;
                bestArea = area;
            }
        }

        return bestIndex;
    }

    private double MarginSum<TItem>(List<TItem> items, Func<TItem, Envelope> envelopeOf)
    {
        double sum = 0;
        for (int i = _minEntries; i <= items.Count - _minEntries; i++)
            sum += Bounds(items, 0, i, envelopeOf).Margin + Bounds(items, i, items.Count, envelopeOf).Margin;
        return sum;
    }

    private static Envelope Bounds<TItem>(List<TItem> items, int from, int to, Func<TItem, Envelope> envelopeOf)
    {
        var bounds = Envelope.EmptyBounds;
        for (int i = from; i < to; i++) bounds = bounds.Extend(envelopeOf(items[i]));
        return bounds;
    }

    /// <summary>
    /// Removes the entry matched by the comparer, drops nodes left empty and shrinks the envelopes
    /// of the leaf's ancestors.
    /// </summary>
    public void Delete(in T item)
    {
        var path = new List<Node>();
        var envelope = item.Envelope;
        if (!FindLeaf(_root, in item, in envelope, path)) return;

        var leaf = path[^1];
        var target = item;
        leaf.Entries!.RemoveAt(leaf.Entries.FindIndex(e => _comparer.Equals(e, target)));
        Count--;
        if (Count == 0)
        {
            Clear();
            return;
        }

        for (int level = path.Count - 1; level >= 0; level--)
        {
            var node = path[level];
            if (node.Count == 0 && level > 0) path[level - 1].Children!.Remove(node);
            else node.UpdateEnvelope();
        }
    }

    private bool FindLeaf(Node node, in T item, in Envelope envelope, List<Node> path)
    {
        path.Add(node);
        if (node.IsLeaf)
        {
            foreach (var entry in node.Entries!)
                if (_comparer.Equals(entry, item)) return true;
        }
        else
        {
            foreach (var child in node.Children!)
                if (child.Envelope.Contains(in envelope) && FindLeaf(child, in item, in envelope, path)) return true;
        }

        path.RemoveAt(path.Count - 1);
        return false;
    }

    /// <summary>
    /// Builds packed nodes from the items (sort-tile-recursive). Meant for an empty tree; items
    /// given to a tree that has entries are inserted one at a time.
    /// </summary>
    public void BulkLoad(T[] items)
    {
        if (Count != 0)
        {
            foreach (var item in items) Insert(in item);
            return;
        }

        if (items.Length == 0) return;

        var level = Pack((T[])items.Clone(), static e => e.Envelope, entries =>
        {
            var leaf = new Node(isLeaf: true);
            leaf.Entries!.AddRange(entries);
            return leaf;
        });
        while (level.Count > 1)
        {
            level = Pack(level.ToArray(), static n => n.Envelope, children =>
            {
                var node = new Node(isLeaf: false);
                node.Children!.AddRange(children);
                return node;
            });
        }

        _root = level[0];
        Count = items.Length;
    }

    /// <summary>
    /// Sorts the items into vertical slices by centre x, sorts each slice by centre y and cuts it
    /// into full nodes.
    /// </summary>
    private List<Node> Pack<TItem>(TItem[] items, Func<TItem, Envelope> envelopeOf, Func<ArraySegment<TItem>, Node> newNode)
    {
        int nodeCount = (items.Length + _maxEntries - 1) / _maxEntries;
        int sliceSize = _maxEntries * (int)Math.Ceiling(Math.Sqrt(nodeCount));
        Comparison<TItem> byY = (a, b) =>
            (envelopeOf(a).Y1 + envelopeOf(a).Y2).CompareTo(envelopeOf(b).Y1 + envelopeOf(b).Y2);
        Array.Sort(items, (a, b) =>
            (envelopeOf(a).X1 + envelopeOf(a).X2).CompareTo(envelopeOf(b).X1 + envelopeOf(b).X2));

        var nodes = new List<Node>(nodeCount);
        for (int start = 0; start < items.Length; start += sliceSize)
        {
            int end = Math.Min(start + sliceSize, items.Length);
            Array.Sort(items, start, end - start, Comparer<TItem>.Create(byY));
            for (int i = start; i < end; i += _maxEntries)
            {
                var node = newNode(new ArraySegment<TItem>(items, i, Math.Min(_maxEntries, end - i)));
                node.UpdateEnvelope();
                nodes.Add(node);
            }
        }

        return nodes;
    }

    #region Serialization

    /// <summary>
    /// Writes the node size and the entries; <see cref="ReadFrom"/> bulk loads them again.
    /// </summary>
    public void WriteTo(BinaryWriter writer, ISerializer serializer)
    {
        writer.Write7BitEncodedInt(_maxEntries);
        writer.Write7BitEncodedInt(Count);
        var stack = new Stack<Node>();
        stack.Push(_root);
        while (stack.TryPop(out var node))
        {
            if (node.IsLeaf)
                foreach (var entry in node.Entries!) serializer.WriteTo(writer, entry);
            else
                foreach (var child in node.Children!) stack.Push(child);
        }
    }

    /// <summary>
    /// Reads a tree written by <see cref="WriteTo"/>; it matches entries on delete with the
    /// default comparer.
    /// </summary>
    public static GenericRTree<T> ReadFrom(BinaryReader reader, IDeserializer deserializer)
    {
        var tree = new GenericRTree<T>(reader.Read7BitEncodedInt());
        var items = new T[reader.Read7BitEncodedInt()];
        for (int i = 0; i < items.Length; i++) items[i] = deserializer.ReadFrom(reader);
        tree.BulkLoad(items);
        return tree;
    }

    public interface ISerializer
    {
        void WriteTo(BinaryWriter writer, T entry);
    }

    public interface IDeserializer
    {
        T ReadFrom(BinaryReader reader);
    }

    /// <summary>
    /// A base for serializers that write and read entries, with helpers for envelopes and JSON.
    /// </summary>
    public abstract class EntrySerializer : ISerializer, IDeserializer
    {
        /// <summary>
        /// The options used by <see cref="WriteJson{TP}"/> and <see cref="ReadJson{TP}"/>.
        /// </summary>
        public JsonSerializerOptions? JsonOptions { get; set; }

        public abstract void WriteTo(BinaryWriter writer, T entry);

        public abstract T ReadFrom(BinaryReader reader);

        protected static void WriteEnvelope(BinaryWriter writer, in Envelope envelope)
        {
            writer.Write(envelope.X1);
            writer.Write(envelope.Y1);
            writer.Write(envelope.X2);
            writer.Write(envelope.Y2);
        }

        protected static Envelope ReadEnvelope(BinaryReader reader) =>
            new Envelope(reader.ReadDouble(), reader.ReadDouble(), reader.ReadDouble(), reader.ReadDouble());

        protected void WriteJson<TP>(BinaryWriter writer, TP payload) =>
            writer.Write(JsonSerializer.Serialize(payload, JsonOptions));

        protected TP ReadJson<TP>(BinaryReader reader) =>
            JsonSerializer.Deserialize<TP>(reader.ReadString(), JsonOptions)!;
    }

    #endregion

    private sealed class Node
    {
        public Node(bool isLeaf)
        {
            if (isLeaf) Entries = new List<T>();
            else Children = new List<Node>();
        }

        public Envelope Envelope = Envelope.EmptyBounds;

        /// <summary>The entries of a leaf; null on inner nodes.</summary>
        public readonly List<T>? Entries;

        /// <summary>The child nodes of an inner node; null on leaves.</summary>
        public readonly List<Node>? Children;

        public bool IsLeaf => Entries != null;

        public int Count => Entries?.Count ?? Children!.Count;

        public void UpdateEnvelope()
        {
            var envelope = Envelope.EmptyBounds;
            if (Entries != null)
                foreach (var entry in Entries) envelope = envelope.Extend(entry.Envelope);
            else
                foreach (var child in Children!) envelope = envelope.Extend(in child.Envelope);
            Envelope = envelope;
        }
    }
}
