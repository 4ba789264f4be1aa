// Stand-in for the game's region (a run of subregions) and its ordering enum.
using System.Collections.Generic;
using UnityEngine;

public enum RegionOrder { ordered, shuffle }

public class M_Region : ScriptableObject
{
    public string regionName;
    public RegionOrder regionOrder;
    public List<M_Subregion> subregions = new List<M_Subregion>();

    // The subregions in the order this run visits them.
    public List<M_Subregion> GetSubregionOrder()
    {
        List<M_Subregion> list = new List<M_Subregion>(subregions);
        if (regionOrder == RegionOrder.shuffle)
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = Random.Range(0, i + 1);
                M_Subregion t = list[i]; list[i] = list[j]; list[j] = t;
            }
        return list;
    }
}
