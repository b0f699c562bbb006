using System;

namespace Scroller;

/// <summary>
/// Where prices come from. Gameplay only ever asks "what does Iron cost right now" — never how the
/// number was computed — so swapping the simulation for another market is one new
/// implementation of this, not an edit across every vendor.
/// </summary>
public interface IMarket
{
    /// <summary>What a ship pays to BUY one unit — the vendor's ask.</summary>
    int BuyPrice(Good g);

    /// <summary>What a ship gets for SELLING one unit — always below <see cref="BuyPrice"/>, because a dealer has to clear the spread to be in business.</summary>
    int SellPrice(Good g);
}

/// <summary>
/// A touch of life in the trade screen: each good's market factor drifts a little on every tick,
/// bounded so a price stays legible. The same seed always opens at the same prices.
/// </summary>
public class SimulatedMarket : IMarket
{
    private const float Floor = 0.6f, Ceil = 1.6f, Step = 0.15f;

    /// <summary>The dealer's cut: sell = buy x spread. 0.85 (15% below ask) is what keeps round-trips losing.</summary>
    private const float Spread = 0.85f;

    private readonly Random _rng;
    private readonly System.Collections.Generic.Dictionary<Good, float> _factor = new();

    public SimulatedMarket(int seed)
    {
        _rng = new Random(seed);
        foreach (var g in Trade.Goods)
            _factor[g] = 1f;
    }

    private float Factor(Good g) => _factor.TryGetValue(g, out var f) ? f : 1f;

    /// <summary>One pass of market activity — called when the trade screen opens.</summary>
    public void Tick()
    {
        foreach (var g in Trade.Goods)
        {
            float delta = (float)(_rng.NextDouble() * 2 - 1) * Step;
            _factor[g] = Math.Clamp(Factor(g) + delta, Floor, Ceil);
        }
    }

    public int BuyPrice(Good g) => Math.Max(1, (int)MathF.Round(Trade.Value(g) * Factor(g)));
    public int SellPrice(Good g) => Math.Max(1, (int)MathF.Round(BuyPrice(g) * Spread));
}
