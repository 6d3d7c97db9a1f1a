/*
 * Keeps values in a keyed dictionary and also ranks each entry by how often it has been
 * referenced, so the least frequently used entries can be released first. Entries added to the
 * cache are placed in a CacheCluster, and the clusters sit in m_ClusterList in ascending UsedCount
 * order. Each cluster sorts its entries into strong, weak and collected lists, based on the state
 * reported by the LaxReference base. When Enabled is set, TryGetValue, the indexer, Reference and
 * Add on an existing key move an entry up to the next cluster, and ReleaseObjects walks the
 * clusters from the least used upward. Members that touch the dictionary or the clusters take
 * m_Lock, and the nested types depend on that lock rather than having their own.
 */
using System;
using System.Collections.Generic;

namespace VELNENEX.Core
{
  public class LaxCache<TKey, TValue> : ILaxCache<TKey, TValue> where TValue : class
  {
    /// <summary>
    /// Shared by every member that reads or changes m_Items or m_ClusterList, and by the nested
    /// cluster operations, which are only called while it is held.
    /// </summary>
    protected object m_Lock = new object();
    /// <summary>
    /// Counts the clusters that Reference dropped from m_ClusterList because they became empty;
    /// Clear does not reset it.
    /// </summary>
    public ulong RemoveCount;
    public LaxCache(string name, long maxCacheSize)
    {
      // Starts disabled, so reference counting and ReleaseObjects do nothing until a caller sets
      // Enabled; until then every entry stays in the UsedCount 1 cluster.
      Enabled = false;
      Name = name;
      UpperCacheThreshold = maxCacheSize;
      // The lower threshold is three quarters of the upper one; for the default 1073741824 it is
      // 805306368.
      LowerCacheThreshold = (long)(maxCacheSize * 0.75);
      RemoveCount = 0;
    }
    public LaxCache(string name)
      : this(name, 1073741824 /*1GB*/)
    {
    }


    public string Name { get; set; }

    public bool Enabled { get; set; }

    public long UpperCacheThreshold { get; private set; }

    public long LowerCacheThreshold { get; private set; }

    public int Count
    {
      get
      {
        int count;

        lock (m_Lock)
        {
          count = m_Items.Count;
        }
        return count;
      }
    }

    /// <summary>
    /// True while the cached weak and collected totals can be reused without walking the clusters
    /// again.
    /// </summary>
    private bool ValidWeakCollected { get; set; }

    /// <summary>
    /// Sums the weak and collected counts of every cluster. Reading WeakItemCount first moves
    /// collected entries out of each weak list, so the two totals do not overlap. The result is
    /// marked reusable only when no weak entries remain, because weak entries can become collected
    /// at any time; any move between lists clears the flag.
    /// </summary>
    private void CalcWeakCollected()
    {
      if (ValidWeakCollected == false)
      {
        lock (m_Lock)
        {
          ulong totalWeakObjects = 0;
          ulong totalCollectedObjects = 0;
          foreach (var cluster in m_ClusterList)
          {
            totalWeakObjects += cluster.WeakItemCount;
            totalCollectedObjects += (ulong)cluster.CollectedItemList.Count;
          }
          TotalWeakObjects = totalWeakObjects;
          TotalCollectedObjects = totalCollectedObjects;
          ValidWeakCollected = (totalWeakObjects == 0);
        }
      }
    }

    private ulong m_TotalWeakObjects;
    public ulong TotalWeakObjects
    {
      get
      {
        CalcWeakCollected();
        return m_TotalWeakObjects;
      }
      private set { m_TotalWeakObjects = value; }
    }

    private ulong m_TotalCollectedObjects;
    public ulong TotalCollectedObjects
    {
      get
      {
        CalcWeakCollected();
        return m_TotalCollectedObjects;
      }
      private set { m_TotalCollectedObjects = value; }
    }

    public bool ContainsKey(TKey key)
    {
      bool found;
      lock (m_Lock)
      {
        found = m_Items.ContainsKey(key);
      }
      return found;
    }

    /// <summary>
    /// Returns false for a missing key and does not count a reference.
    /// </summary>
    public bool IsAlive(TKey key)
    {
      bool isAlive;

      lock (m_Lock)
      {
        if (m_Items.TryGetValue(key, out CacheItem item))
        {
          isAlive = item.IsAlive;
        }
        else
        {
          isAlive = false;
        }
      }

      return isAlive;
    }

    /// <summary>
    /// True only when the key exists and its entry is both weak and alive; a missing key gives
    /// false.
    /// </summary>
    public bool IsWeakAndAlive(TKey key)
    {
      bool isWeakAndAlive;

      lock (m_Lock)
      {
        if (m_Items.TryGetValue(key, out CacheItem item))
        {
          isWeakAndAlive = (item.IsWeak && item.IsAlive);
        }
        else
        {
          isWeakAndAlive = false;
        }
      }

      return isWeakAndAlive;
    }

    /// <summary>
    /// Unlike GetValue, a hit counts as a reference, so with Enabled set the entry moves one
    /// cluster up. On a miss, value is null.
    /// </summary>
    public bool TryGetValue(TKey key, out TValue value)
    {
      bool isFound;

      lock (m_Lock)
      {
        isFound = m_Items.TryGetValue(key, out CacheItem item);
        if (isFound)
        {
          Reference(item);
          value = item.Target;
        }
        else
        {
          value = null;
        }
      }
      return isFound;
    }

    /// <summary>
    /// Reads the target without counting a reference, so the entry's LFU rank is left as it is.
    /// </summary>
    public TValue GetValue(TKey key)
    {
      TValue value;

      lock (m_Lock)
      {
        if (m_Items.TryGetValue(key, out CacheItem item))
        {
          value = item.Target;
        }
        else
        {
          value = null;
        }
      }
      return value;
    }

    /// <summary>
    /// Goes through TryGetValue, so each indexer read counts as a reference and a missing key
    /// returns null.
    /// </summary>
    public TValue this[TKey key]
    {
      get
      {
        TryGetValue(key, out TValue value);
        return value;
      }
    }

    /// <summary>
    /// Takes no lock and returns null for a missing key; callers must already hold m_Lock.
    /// </summary>
    private CacheItem GetItem(TKey key)
    {
      m_Items.TryGetValue(key, out var item);
      return item;
    }

    /// <summary>
    /// Dirty entries are never released. A clean entry moves to its cluster's weak list only when
    /// its Release() returns true.
    /// </summary>
    public void Release(TKey id)
    {
      lock (m_Lock)
      {
        if (m_Items.TryGetValue(id, out var item))
        {
          if (item.Dirty == false && item.Release())
          {
            MoveToWeakItemList(item);
          }
        }
      }
    }

    /// <summary>
    /// When Hold() succeeds, the entry goes back to the strong list. If it fails and the entry is
    /// already collected, it moves to the collected list, so the lists match the entry's state.
    /// </summary>
    public void Hold(TKey id)
    {
      lock (m_Lock)
      {
        if (m_Items.TryGetValue(id, out var item))
        {
          if (item.Hold())
          {
            MoveToStrongItemList(item);
          }
          else if (item.Collected)
          {
            MoveToCollectedItemList(item);
          }
        }
      }
    }

    /// <summary>
    /// Acts only when the flag really changes. In both directions it then calls Hold(), so an entry
    /// marked dirty is pinned in the strong list, where Release and ReleaseObjects skip it.
    /// </summary>
    public void MarkDirty(TKey key, bool dirty)
    {
      lock (m_Lock)
      {
        if (m_Items.TryGetValue(key, out CacheItem item))
        {
          if (item.Dirty != dirty)
          {
            item.Dirty = dirty;
            if (item.Hold())
            {
              MoveToStrongItemList(item);
            }
            else if (item.Collected)
            {
              MoveToCollectedItemList(item);
            }
          }
        }
      }
    }

    public void MarkDirty(TKey key)
    {
      MarkDirty(key, true);
    }

    public void MarkClean(TKey key)
    {
      MarkDirty(key, false);
    }

    /// <summary>
    /// Clears the dirty flag on every entry and tries to hold each one. Entries whose Hold() fails
    /// stay in the list they are in.
    /// </summary>
    public void MarkClean()
    {
      lock (m_Lock)
      {
        foreach (var item in m_Items.Values)
        {
          item.Dirty = false;
          if (item.Hold())
          {
            MoveToStrongItemList(item);
          }
        }
      }
    }

    /// <summary>
    /// Drops all entries and clusters together so that no cluster keeps pointing at removed items;
    /// RemoveCount is left unchanged.
    /// </summary>
    public void Clear()
    {
      lock (m_Lock)
      {
        m_Items.Clear();
        m_ClusterList.Clear();
      }
    }

    /// <summary>
    /// Finds or creates the cluster for usedCount in a list kept in ascending order with one
    /// cluster per count, starting the search at current's node (or the first node) so that a +1
    /// step stays local. Example: with counts 1, 3, 5, current at 3 and usedCount 4, the walk stops
    /// at 5, and a new cluster 4 is inserted before it. With usedCount 2, the walk goes back to 1,
    /// and the new cluster is inserted after it.
    /// </summary>
    private CacheCluster GetCluster(LinkedList<CacheCluster> list, CacheCluster current, ulong usedCount)
    {
      if (list == null)
      {
        throw new ArgumentException("list must not be null.");
      }

      CacheCluster cluster;

      // m_ClusterList 가 비어 있는지 확인하여 비어 있다면 새로운 첫번째 CacheUsageCluster 를 추가
      if (list.First == null)
      {
        cluster = new CacheCluster(usedCount);
        list.AddFirst(cluster.ListItemNode);
      }
      else
      {
        // current must still be linked into list, because its node is the starting point of the
        // walk.
        LinkedListNode<CacheCluster> node = current?.ListItemNode;
        node ??= list.First;


        if (usedCount >= node.Value.UsedCount)
        {
          // 처음부터 마지막 노드 방향으로 이동하면서 지정한 위치를 찾습니다. 
          while (node != null && usedCount > node.Value.UsedCount)
          {
            node = node.Next;
          }
          if (node != null)
          {
            // An equal count reuses the existing cluster, so no count ever appears twice in the
            // list.
            if (usedCount == node.Value.UsedCount)
            {
              cluster = node.Value;
            }
            else
            {
              cluster = new CacheCluster(usedCount);
              list.AddBefore(node, cluster.ListItemNode);
            }
          }
          else
          {
            // Walking past the last node means usedCount is larger than every cluster, so the new
            // cluster goes at the end.
            cluster = new CacheCluster(usedCount);
            list.AddLast(cluster.ListItemNode);
          }
        }
        else
        {
          // 현재 Usage 위치부터 처음 방향으로 이동하면서 지정한 위치를 찾습니다. 
          while (node != null && usedCount < node.Value.UsedCount)
          {
            node = node.Previous;
          }
          if (node != null)
          {
            if (usedCount == node.Value.UsedCount)
            {
              cluster = node.Value;
            }
            else
            {
              cluster = new CacheCluster(usedCount);
              list.AddAfter(node, cluster.ListItemNode);
            }
          }
          else
          {
            // Walking past the first node means usedCount is smaller than every cluster, so the
            // new cluster goes at the front.
            cluster = new CacheCluster(usedCount);
            list.AddFirst(cluster.ListItemNode);
          }
        }
      }

      return cluster;
    }

    /// <summary>
    /// The three Move helpers clear ValidWeakCollected only when the cluster really moved the
    /// entry, so the cached totals are recomputed on the next read.
    /// </summary>
    private void MoveToStrongItemList(CacheItem item)
    {
      if (item != null)
      {
        if (item.Cluster.MovetoStrongItemList(item))
        {
          ValidWeakCollected = false;
        }
      }
    }

    private void MoveToWeakItemList(CacheItem item)
    {
      if (item != null)
      {
        if (item.Cluster.MovetoWeakItemList(item))
        {
          ValidWeakCollected = false;
        }
      }
    }

    private void MoveToCollectedItemList(CacheItem item)
    {
      if (item != null)
      {
        if (item.Cluster.MovetoCollectedItemList(item))
        {
          ValidWeakCollected = false;
        }
      }
    }

    /// <summary>
    /// For an existing key, Add replaces the target, puts the entry back on the strong list and
    /// counts one reference. A new key gets a new entry in the UsedCount 1 cluster. Either way the
    /// stored entry is returned.
    /// </summary>
    public CacheItem Add(TKey key, TValue value)
    {
      CacheItem item;
      lock (m_Lock)
      {
        if (m_Items.TryGetValue(key, out item))
        {
          item.Target = value;
          CacheCluster cluster = item.Cluster;

          MoveToStrongItemList(item);
          Reference(item);
        }
        else
        {
          item = new CacheItem(value);
          m_Items.Add(key, item);

          // 처음 만들어지는 캐시안에 넣는다. 
          CacheCluster cacheCluster = GetCluster(m_ClusterList, null, 1);
          cacheCluster.Add(item);
        }
      }
      return item;
    }

    /// <summary>
    /// With Enabled set, moves the entry from its cluster to the one for UsedCount + 1. The next
    /// cluster is looked up before the entry is removed, so the old cluster is still linked and can
    /// serve as the starting point. A null entry or an entry without a cluster is returned
    /// unchanged.
    /// </summary>
    private CacheItem Reference(CacheItem item)
    {
      if (Enabled)
      {
        if (item?.Cluster != null)
        {
          CacheCluster cluster = item.Cluster;
          CacheCluster nextCluster = GetCluster(m_ClusterList, item.Cluster, item.Cluster.UsedCount + 1);

          // 옮기려는 CacheUsageCluster 에 아이템을 추가합니다. 
          cluster.Remove(item);
          // Add files the entry into the strong, collected or weak list according to its current
          // state, not the list it came from.
          nextCluster.Add(item);

          // 기존 CacheUsageCluster 에 아이템이 없으면 전체 cache 에서 
          // 이것을 제거합니다. 
          if (cluster.IsEmpty)
          {
            m_ClusterList.Remove(cluster);
            RemoveCount++;
          }
        }
      }
      return item;
    }

    /// <summary>
    /// Counts one reference for the key and returns its entry, or null when the key is missing.
    /// </summary>
    public CacheItem Reference(TKey key)
    {
      CacheItem item;
      lock (m_Lock)
      {
        item = GetItem(key);
        Reference(item);
      }

      return item;
    }

    /// <summary>
    /// Unlinks the entry from the dictionary and from its cluster's list, and returns it, or null
    /// when the key is missing. Only weak or collected entries clear the cached totals, because
    /// strong entries are not counted in them.
    /// </summary>
    public CacheItem Remove(TKey key)
    {
      CacheItem item;
      lock (m_Lock)
      {
        if (m_Items.TryGetValue(key, out item))
        {
          m_Items.Remove(key);
          item.Cluster?.Remove(item);
          if (item.IsWeak || item.Collected)
          {
            ValidWeakCollected = false;
          }
        }
      }
      return item;
    }

    /// <summary>
    /// Yields the entries from least to most referenced, and within a cluster the strong ones
    /// first, then the weak, then the collected. Because this is an iterator, m_Lock is taken on
    /// the first MoveNext and held until the enumeration ends or is disposed.
    /// </summary>
    public IEnumerable<CacheItem> LFUValues
    {
      get
      {
        lock (m_Lock)
        {
          // m_ClusterList 를 오름차순으로 순회(enum)합니다. 
          foreach (CacheCluster cluster in m_ClusterList)
          {
            foreach (CacheItem item in cluster.AllItems)
            {
              yield return item;
            }
          }
        }
      }
    }

    /// <summary>
    /// Yields targets in dictionary order; m_Lock is held from the first MoveNext until the
    /// enumeration ends or is disposed.
    /// </summary>
    public IEnumerable<TValue> Values
    {
      get
      {
        lock (m_Lock)
        {
          foreach (CacheItem item in m_Items.Values)
          {
            yield return item.Target;
          }
        }
      }
    }

    public IEnumerable<TKey> Keys
    {
      get
      {
        lock (m_Lock)
        {
          foreach (var key in m_Items.Keys)
          {
            yield return key;
          }
        }
      }
    }

    /// <summary>
    /// Releases up to releaseCount clean strong entries, starting with the least used clusters, and
    /// passes only the remaining quota to each cluster. Example: with releaseCount 5, if cluster 1
    /// releases 3, cluster 2 is asked for 2. A null selector accepts every target. Returns 0 when
    /// the cache is disabled.
    /// </summary>
    public ulong ReleaseObjects(ulong releaseCount, Func<TValue, bool> selector)
    {
      ulong goalCount = 0;

      if (Enabled)
      {
        lock (m_Lock)
        {
          for (var node = m_ClusterList.First; node != null && goalCount < releaseCount; node = node.Next)
          {
            ulong count = node.Value.ReleaseObjects(releaseCount - goalCount, selector);
            goalCount += count;
          }
          if (goalCount > 0)
          {
            ValidWeakCollected = false;
          }
        }
      }
      return goalCount;
    }


    /// <summary>
    /// Asks every cluster to hold its weak entries again and returns how many went back to a strong
    /// list.
    /// </summary>
    public ulong HoldReleasedObjects()
    {
      ulong releasedCount = 0;
      lock (m_Lock)
      {
        for (var node = m_ClusterList.First; node != null; node = node.Next)
        {
          ulong count = node.Value.HoldObjects();
          releasedCount += count;
        }
      }
      if (releasedCount > 0)
      {
        ValidWeakCollected = false;
      }
      return releasedCount;
    }

    /// <summary>
    /// A cache entry that records its current cluster and owns one reusable list node.
    /// </summary>
    public class CacheItem : LaxReference<TValue>
    {
      public CacheCluster Cluster;
      private LinkedListNode<CacheItem> m_ListItemNode;

      public CacheItem(TValue value)
        : this(value, null)
      {
      }
      public CacheItem(TValue value, CacheCluster cluster)
        : base(value)
      {
        Dirty = false;
      }

      /// <summary>
      /// The node is created once and reused. A LinkedListNode can belong to only one list at a
      /// time, which is why every move unlinks it from its old list before adding it to the new
      /// one.
      /// </summary>
      public LinkedListNode<CacheItem> ListItemNode
      {
        get
        {
          if (m_ListItemNode == null)
          {
            m_ListItemNode = new LinkedListNode<CacheItem>(this);
          }
          return m_ListItemNode;
        }
      }

      internal bool Dirty { get; set; }
    }

    /// <summary>
    /// Groups the entries that share one UsedCount and keeps each of them in exactly one of three
    /// lists, according to its reference state.
    /// </summary>
    public class CacheCluster
    {
      public readonly ulong UsedCount;
      private LinkedListNode<CacheCluster> m_ListItemNode;
      /// <summary>
      /// Not read or written anywhere in the code shown here.
      /// </summary>
      public LinkedListNode<CacheItem> Items;

      private LinkedList<CacheItem> m_StrongItemList;
      private LinkedList<CacheItem> m_WeakItemList;
      private LinkedList<CacheItem> m_CollectedItemList;

      public CacheCluster(ulong usedCount)
      {
        UsedCount = usedCount;
      }

      public LinkedListNode<CacheCluster> ListItemNode
      {
        get
        {
          if (m_ListItemNode == null)
          {
            m_ListItemNode = new LinkedListNode<CacheCluster>(this);
          }
          return m_ListItemNode;
        }
      }

      public LinkedList<CacheItem> StrongItemList
      {
        get
        {
          m_StrongItemList ??= new LinkedList<CacheItem>();
          return m_StrongItemList;
        }
      }

      public LinkedList<CacheItem> WeakItemList
      {
        get
        {
          m_WeakItemList ??= new LinkedList<CacheItem>();
          return m_WeakItemList;
        }
      }

      public LinkedList<CacheItem> CollectedItemList
      {
        get
        {
          m_CollectedItemList ??= new LinkedList<CacheItem>();
          return m_CollectedItemList;
        }
      }

      /// <summary>
      /// Moves the weak entries whose targets are collected into the collected list. The next node
      /// is saved first, because moving an entry unlinks its node and clears its Next.
      /// </summary>
      private ulong MoveCollectedItems()
      {
        ulong count = 0;
        for (var itemNode = WeakItemList.First; itemNode != null;)
        {
          var nextNode = itemNode.Next;
          if (itemNode.Value.Collected)
          {
            if (MovetoCollectedItemList(itemNode.Value))
            {
              count++;
            }
          }
          itemNode = nextNode;
        }
        return count;
      }

      /// <summary>
      /// Moves collected entries out of the weak list before counting, so the count covers only
      /// weak entries whose targets are still uncollected.
      /// </summary>
      public ulong WeakItemCount
      {
        get
        {
          if (WeakItemList.Count > 0)
          {
            MoveCollectedItems();
          }
          return (ulong)WeakItemList.Count;
        }
      }
      public ulong CollectedItemCount
      {
        get
        {
          if (WeakItemList.Count > 0)
          {
            MoveCollectedItems();
          }
          return (ulong)CollectedItemList.Count;
        }
      }

      /// <summary>
      /// Returns a label for one of this cluster's lists: "NULL" for a null list and "Unknown" for
      /// a list from somewhere else.
      /// </summary>
      private string ItemListName(LinkedList<CacheItem> itemList)
      {
        string result;

        if (itemList != null)
        {
          if (itemList == StrongItemList)
          {
            result = "StrongItemList";
          }
          else if (itemList == CollectedItemList)
          {
            result = "CollectedItemList";
          }
          else if (itemList == WeakItemList)
          {
            result = "WeakItemList";
          }
          else
          {
            result = "Unknown";
          }
        }
        else
        {
          result = "NULL";
        }

        return result;
      }

      private bool TestItemList(CacheItem item, LinkedList<CacheItem> itemList)
      {
        return true;
      }

      /// <summary>
      /// Chooses a list from the entry's state, testing strong first, then collected, then weak; an
      /// entry in none of these states gets null.
      /// </summary>
      private LinkedList<CacheItem> GetExpectedtItemList(CacheItem item)
      {
        LinkedList<CacheItem> itemList;
        if (item != null)
        {
          if (item.IsStrong)
          {
            itemList = StrongItemList;
          }
          else if (item.Collected)
          {
            itemList = CollectedItemList;
          }
          else if (item.IsWeak)
          {
            itemList = WeakItemList;
          }
          else
          {
            itemList = null;
          }
        }
        else
        {
          itemList = null;
        }

        return itemList;
      }

      /// <summary>
      /// Appends the entry to the list chosen by its state and records this cluster as its owner.
      /// The entry must not still be linked into another list.
      /// </summary>
      public void Add(CacheItem item)
      {
        LinkedList<CacheItem> itemList = GetExpectedtItemList(item);

        itemList.AddLast(item.ListItemNode);
        item.Cluster = this;
      }

      /// <summary>
      /// Unlinks the entry from whichever list holds it and clears its cluster. The cluster itself
      /// stays in m_ClusterList even if it is now empty.
      /// </summary>
      public CacheItem Remove(CacheItem item)
      {
        if (item != null)
        {
          if (item.ListItemNode.List != null)
          {
            item.ListItemNode.List.Remove(item.ListItemNode);
          }
          item.Cluster = null;
        }
        return item;
      }

      /// <summary>
      /// Returns false when the entry is already in the weak list, so the caller does not clear the
      /// cached totals for a move that did not happen.
      /// </summary>
      public bool MovetoWeakItemList(CacheItem item)
      {
        // 동일한 CacheItemList 에 들어있을 경우는 처리하지 않습니다.

        bool moved;
        if (item.ListItemNode.List != WeakItemList)
        {
          if (TestItemList(item, StrongItemList))
          {
            if (item.ListItemNode.List != null)
            {
              item.ListItemNode.List.Remove(item.ListItemNode);
            }
            WeakItemList.AddLast(item.ListItemNode);
            moved = true;
          }
          else
          {
            moved = false;
          }
        }
        else
        {
          moved = false;
        }

        return moved;
      }

      public bool MovetoCollectedItemList(CacheItem item)
      {
        // 동일한 CacheItemList 에 들어있을 경우는 처리하지 않습니다.

        bool moved;
        if (item.ListItemNode.List != CollectedItemList)
        {
          if (TestItemList(item, WeakItemList))
          {
            if (item.ListItemNode.List != null)
            {
              item.ListItemNode.List.Remove(item.ListItemNode);
            }
            CollectedItemList.AddLast(item.ListItemNode);
            moved = true;
          }
          else
          {
            moved = false;
          }
        }
        else
        {
          moved = false;
        }
        return moved;
      }

      public bool MovetoStrongItemList(CacheItem item)
      {
        // 동일한 CacheItemList 에 들어있을 경우는 처리하지 않습니다.

        bool moved;
        if (item.ListItemNode.List != StrongItemList)
        {
          if (TestItemList(item, CollectedItemList))
          {
            if (item.ListItemNode.List != null)
            {
              item.ListItemNode.List.Remove(item.ListItemNode);
            }
            StrongItemList.AddLast(item.ListItemNode);
            moved = true;
          }
          else
          {
            moved = false;
          }
        }
        else
        {
          moved = false;
        }
        return moved;
      }

      /// <summary>
      /// Unlike MovetoStrongItemList, this does not check the entry's current list. HoldObjects
      /// calls it only for nodes taken from the weak list.
      /// </summary>
      public bool MoveWeaktoStrongItemList(CacheItem item)
      {
        bool moved;
        if (TestItemList(item, WeakItemList))
        {
          if (item.ListItemNode.List != null)
          {
            item.ListItemNode.List.Remove(item.ListItemNode);
          }
          StrongItemList.AddLast(item.ListItemNode);
          moved = true;
        }
        else
        {
          moved = false;
        }
        return moved;
      }

      /// <summary>
      /// Walks the strong list, skipping dirty entries and entries that are not strong, and stops
      /// once releaseCount entries have been moved. The next node is saved because a successful
      /// move unlinks the current one.
      /// </summary>
      public ulong ReleaseObjects(ulong releaseCount, Func<TValue, bool> selector)
      {
        ulong goalCount = 0;
        for (var node = StrongItemList.First; node != null && goalCount < releaseCount;)
        {
          var nextNode = node.Next;
          if (node.Value.Dirty == false && node.Value.IsStrong)
          {
            if (selector == null || selector(node.Value.Target))
            {
              if (node.Value.Release())
              {
                if (MovetoWeakItemList(node.Value))
                {
                  goalCount++;
                }
              }
            }
          }
          node = nextNode;
        }
        return goalCount;
      }

      /// <summary>
      /// Walks the weak list and sends each entry whose Hold() succeeds back to the strong list,
      /// counting only those moves.
      /// </summary>
      public ulong HoldObjects()
      {
        ulong heldCount = 0;

        for (var node = WeakItemList.First; node != null;)
        {
          var nextNode = node.Next;
          if (node.Value.Hold())
          {
            if (MoveWeaktoStrongItemList(node.Value))
            {
              heldCount++;
            }
            else if (node.Value.Collected)
            {
              MovetoCollectedItemList(node.Value);
            }
          }
          node = nextNode;
        }
        return heldCount;
      }

      public IEnumerable<CacheItem> AllItems
      {
        get
        {
          foreach (var item in StrongItemList)
          {
            yield return item;
          }
          foreach (var item in WeakItemList)
          {
            yield return item;
          }
          foreach (var item in CollectedItemList)
          {
            yield return item;
          }
        }
      }

      /// <summary>
      /// Reference checks this to decide whether the cluster should be dropped from m_ClusterList.
      /// </summary>
      public bool IsEmpty => StrongItemList.Count == 0 && WeakItemList.Count == 0 && CollectedItemList.Count == 0;
    }

    /// <summary>
    /// Kept in ascending UsedCount order with at most one cluster per count; GetCluster and
    /// ReleaseObjects depend on that order.
    /// </summary>
    LinkedList<CacheCluster> m_ClusterList = new LinkedList<CacheCluster>();


    /// <summary>
    /// The authoritative key-to-entry map: membership, Count and key lookups all go through it
    /// rather than through the clusters.
    /// </summary>
    private Dictionary<TKey, CacheItem> m_Items = new Dictionary<TKey, CacheItem>();

  }
}
