/*
 * Groups devices by the group they play in: each group leader is keyed by its GroupId, then every
 * non-leader whose GroupId matches a known leader joins that leader's follower list.
 */
namespace Zalsabex.Audio.AirPlay;

public static class AirPlayGroups
{
    public static Dictionary<T, List<T>> FollowersByLeader<T>(IEnumerable<T> devices, Func<T, AirPlayDeviceData> data)
    {
        var all = devices.ToList();
        var leaders = new Dictionary<string, T>();
        foreach (var leader in all.Where(d => data(d).IsGroupLeader))
            leaders[data(leader).GroupId!] = leader;

        // Each remaining leader gets a list, even if it stays empty.
        var followers = leaders.Values.Distinct().ToDictionary(leader => leader, _ => new List<T>());
        foreach (var device in all)
        {
            var info = data(device);
            if (info.GroupId is not null && !info.IsGroupLeader &&
                leaders.TryGetValue(info.GroupId, out var leader))
                followers[leader].Add(device);
        }
        return followers;
    }
}
