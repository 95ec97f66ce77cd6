/*
 * Turns the tuning text for level-up prizes into per-level prize lists and, on level up, picks
 * that level's prizes and reports them. ProcessTuningData runs from the tuning-data callback
 * registered in the constructor and fills _jackpotPrizesDefPick2 and its fill-data twin, both
 * indexed by level. GeneratePrizes reads the current experience level and has GetPrizes take and
 * shuffle the fixed prizes and draw any remaining ones from a shuffle bag. It then uploads a
 * tracking event that sums currency-like prizes and names the others.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FC;
using URandom;

/// <summary>
///  this class holds the treasure prize weight
/// </summary>
public class TreasurePrizeWeight
{
    /// <summary>
    /// One prize parsed from a tuning token: the type comes from the token's ending and the
    /// quantity from its first piece.
    /// </summary>
    public TreasurePrizeType _type;
    public int _weight;
    public int _quantity;
    public bool _wasPicked;
}


public class LevelUpModel
{
    // define number of prizes that we are looping in level up slot machine
    public int _numOfPrizesRequired = 2;

    /// <summary>
    /// GetPrizes draws numOfPrizesRequired minus this many extra prizes from the fill bag; with
    /// both fields at 2 the count is 0, so every prize comes from the level's fixed list.
    /// </summary>
    public int _numOfPrizesToPick = 2;

    public List<List<TreasurePrizeWeight>> _jackpotPrizeDef;
    public List<TreasurePrizeWeight> _jackpotPrizeDefaultsDef;
    /// <summary>
    /// Indexed by jackpot level; index 0 is the list ProcessTuningData creates before parsing, and
    /// each accepted line for a level appends two prizes to that level's list.
    /// </summary>
    public List<List<TreasurePrizeWeight>> _jackpotPrizesDefPick2;
    public List<List<TreasurePrizeWeight>> _jackpotPrizesDefPick2FillData;

    /// <summary>
    /// Null until GeneratePrizes first runs; each call replaces it with a new list.
    /// </summary>
    public List<TreasurePrizeWeight> _prizesToGive { get; private set; }

    Brain _brain;

    public LevelUpModel(Brain brain)
    {
        _brain = brain;

        // The prize tables stay null until this callback runs ProcessTuningData, so GeneratePrizes
        // depends on tuning data having arrived.
        TuningDataManager.instance.AddOnGotTuningDataCallback(LoadTuningData);
    }

    public void GeneratePrizes()
    {
        int level = _brain._xp._expLevel;
        // The experience level is used directly as the list index, so tuning must define lines for
        // every level up to the player's current one.
        _prizesToGive = GetPrizes(level, _numOfPrizesRequired, _numOfPrizesToPick);

        TrackingEvent te = new TrackingEvent(TrackingEventCategory.play, TrackingEventType.level_up) {level = level};

        // Counts prizes of types without their own tracking field; the first fills reward_1 and
        // val, every later one overwrites reward_2 and val2, so two MaxBet prizes fill both slots.
        int count = 0;

        for (int i = 0, iLen = _prizesToGive.Count; i < iLen; i++)
        {
            TreasurePrizeWeight prize = _prizesToGive[i];
            switch (prize._type)
            {
                // Tracked types add up their quantities, so two coin prizes of 100 and 250 give
                // coin_source 350.
                case TreasurePrizeType.CoinVariableAmount:
                    te.coin_source += (ulong) prize._quantity;
                    break;

                case TreasurePrizeType.ExperienceVariableAmount:
                    te.exp_source += (ulong) prize._quantity;
                    break;

                case TreasurePrizeType.VIPPoints:
                    te.vip_exp_source += (ulong) prize._quantity;
                    break;

                case TreasurePrizeType.Key:
                    te.key_source += (ulong) prize._quantity;
                    break;

                default:
                    // we don't know how many prizes we are giving here yet. We need to know 2 different rewards
                    if (count == 0)
                    {
                        te.reward_1 = prize._type.ToString();
                        te.val = prize._quantity;
                    }
                    else
                    {
                        te.reward_2 = prize._type.ToString();
                        te.val2 = prize._quantity;
                    }
                    count++;
                    break;
            }

        }

        TrackingEngine.UploadEvent(te, true);
    }

    //========
    // This is called to get prize when level up is triggered
    // Prizes will be picked according to the weight
    // ========
    private List<TreasurePrizeWeight> GetPrizes(int jackpotLevel, int numOfPrizesRequired, int numOfPrizesToPick)
    {
        List<TreasurePrizeWeight> prizesToGive = new List<TreasurePrizeWeight>();
        List<TreasurePrizeWeight> availablePrizes;

        // The list is the tuning table's own list, not a copy; only the new prizesToGive list is
        // shuffled below.
        var prizesTemp = _jackpotPrizesDefPick2[jackpotLevel];
        availablePrizes = prizesTemp;

        // A short list is only logged; execution still reaches the loop that reads the first
        // numOfPrizesToPick entries.
        if (numOfPrizesToPick > availablePrizes.Count)
        {
            FC.Debug.LogError("Not enought prizes in data array");
        }

        for (int i = 0; i < numOfPrizesToPick; i++)
        {
            // Entries come in file order, so with two per line these are the two prizes from the
            // level's first tuning line.
            prizesToGive.Add(availablePrizes[i]);
        }

        // Shuffling with the secure generator makes the returned order random rather than file
        // order.
        HelperMethods.Shuffle(prizesToGive, _brain._secureRnd);

        // Fill the rest of prizes here
        ShuffleBagCollection<TreasurePrizeWeight> shuffleBag = new ShuffleBagCollection<TreasurePrizeWeight>(Brain.instance._rnd._rand);
        foreach (var prize in _jackpotPrizesDefPick2FillData[jackpotLevel])
        {
            shuffleBag.Add(prize, 1);
        }

        for (int i = 0; i < numOfPrizesRequired - numOfPrizesToPick; i++)
        {
            prizesToGive.Add(shuffleBag.Next());
        }

        // Checks the total against numOfPrizesRequired; any mismatch is logged, not corrected.
        if (prizesToGive.Count != numOfPrizesRequired)
        {
            FC.Debug.LogError("Error filling prizes list.");
        }

        return prizesToGive;
    }

    void LoadTuningData(TuningData tuning)
    {
        ProcessTuningData(tuning);
    }

    private void ProcessTuningData(TuningData tuning)
    {
        // Each line is expected as three comma-separated tokens: level, first prize, second prize.
        string s = tuning.jackpotPrizesPick2;

        _jackpotPrizesDefPick2 = new List<List<TreasurePrizeWeight>>();
        _jackpotPrizesDefPick2FillData = new List<List<TreasurePrizeWeight>>();

        // create default
        _jackpotPrizesDefPick2.Add(new List<TreasurePrizeWeight>());
        // Both tables start with one list at index 0, so a line for level 1 finds Count equal to 1
        // and appends the list for index 1.
        _jackpotPrizesDefPick2FillData.Add(new List<TreasurePrizeWeight>());

        int level = 0;

        // handle prizes
        string[] lines = s.Split(HelperMethods.SPLIT_NEWLINES, StringSplitOptions.RemoveEmptyEntries);
        foreach (var line in lines)
        {

            // Empty lines are already removed by the split, so line[0] exists; lines starting with
            // '#' or '/' are comments.
            if (line[0] == '#' || line[0] == '/')
            {
                continue;
            }

            string[] toks = line.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            // Lines with any other token count are logged and skipped, so they add no prizes.
            if (toks.Length != 3)
            {
                FC.Debug.LogError("Bad rewards input: " + line);
            }
            else
            {
                int jackpotLevel = int.Parse(toks[0]);
                string prize1 = toks[1];
                string prize2 = toks[2];
                string prize1Fill = string.Empty;
                string prize2Fill = string.Empty;
                string prize3Fill = string.Empty;

                if (toks.Length > 3)
                {
                    prize1Fill = toks[3];
                    prize2Fill = toks[4];
                    prize3Fill = toks[5];
                }
                // create any missing prize lists
                if (_jackpotPrizesDefPick2.Count <= jackpotLevel)
                {
                    // A new level is added only when it equals the current count, so levels must
                    // appear in ascending order without gaps; further lines for an existing level
                    // skip this and append to its list.
                    if (jackpotLevel == _jackpotPrizesDefPick2.Count)
                    {
                        _jackpotPrizesDefPick2.Add(new List<TreasurePrizeWeight>());
                    }
                    else if (jackpotLevel == -1)
                    {
                        // for creating default list
                    }
                    else
                    {
                        FC.Debug.LogError("ERROR!!! tried to add a jackpot level, " + jackpotLevel + ", but we already have that one. jackpot prize level = " + _jackpotPrizesDefPick2.Count);
                    }
                }

                if (_jackpotPrizesDefPick2FillData.Count <= jackpotLevel)
                {
                    // Keeps the fill table's indexes in step with the prize table for the same
                    // level.
                    if (jackpotLevel == _jackpotPrizesDefPick2FillData.Count)
                    {
                        _jackpotPrizesDefPick2FillData.Add(new List<TreasurePrizeWeight>());
                    }
                    else if (jackpotLevel == -1)
                    {
                        // for creating default list
                    }
                }

                TreasurePrizeWeight twp1 = new TreasurePrizeWeight();
                twp1._type = TreasurePrizeTypeFromString(prize1);
                twp1._quantity = TryGetPrizeQuantityFromString(prize1);

                TreasurePrizeWeight twp2 = new TreasurePrizeWeight();
                twp2._type = TreasurePrizeTypeFromString(prize2);
                twp2._quantity = TryGetPrizeQuantityFromString(prize2);

                // Setup fill data
                TreasurePrizeWeight twp1FillData = null;
                TreasurePrizeWeight twp2FillData = null;
                TreasurePrizeWeight twp3FillData = null;

                // Bring the fill data config in
                if (toks.Length > 3)
                {
                    twp1FillData = new TreasurePrizeWeight();
                    twp1FillData._type = TreasurePrizeTypeFromString(prize1Fill);
                    twp1FillData._quantity = TryGetPrizeQuantityFromString(prize1Fill);

                    twp2FillData = new TreasurePrizeWeight();
                    twp2FillData._type = TreasurePrizeTypeFromString(prize2Fill);
                    twp2FillData._quantity = TryGetPrizeQuantityFromString(prize2Fill);

                    twp3FillData = new TreasurePrizeWeight();
                    twp3FillData._type = TreasurePrizeTypeFromString(prize3Fill);
                    twp3FillData._quantity = TryGetPrizeQuantityFromString(prize3Fill);
                }
                // this is where we add our data. Jackpot level is usually our slot machine level
                if (jackpotLevel >= 0)
                {
                    // Negative levels such as -1 are parsed but stored in neither table.
                    _jackpotPrizesDefPick2[jackpotLevel].Add(twp1);
                    _jackpotPrizesDefPick2[jackpotLevel].Add(twp2);

                    // Add the data config here
                    if (toks.Length > 3)
                    {
                        _jackpotPrizesDefPick2FillData[jackpotLevel].Add(twp1FillData);
                        _jackpotPrizesDefPick2FillData[jackpotLevel].Add(twp2FillData);
                        _jackpotPrizesDefPick2FillData[jackpotLevel].Add(twp3FillData);
                    }
                }

                level++;
            }
        }
    } // ProcessTuningData



    private TreasurePrizeType TreasurePrizeTypeFromString(string s)
    {
        // Types are matched by the string's ending in this order, and an unknown ending is logged
        // and treated as a coin prize.
        if (s.EndsWith("Coin"))
        {
            return TreasurePrizeType.CoinVariableAmount;
        }

        if (s.EndsWith("Max Bet"))
        {
            return TreasurePrizeType.MaxBet;
        }

        if (s.EndsWith("VIP Point") || s.EndsWith("Vip Point"))
        {
            return TreasurePrizeType.VIPPoints;
        }

        if (s.EndsWith("XP"))
        {
            return TreasurePrizeType.ExperienceVariableAmount;
        }

        if (s.EndsWith("Key"))
        {
            return TreasurePrizeType.Key;
        }

        //  this is the default...
        FC.Debug.LogError("Unknown treasure type: " + s);
        return TreasurePrizeType.CoinVariableAmount;
    }

    private int TryGetPrizeQuantityFromString(string s)
    {
        string[] split = s.Split(HelperMethods.SPLIT_COLON, StringSplitOptions.RemoveEmptyEntries);
        if (split.Length < 2)
        {
            FC.Debug.Log("Bad prize amount: " + s);
            // Fewer than two pieces after splitting on SPLIT_COLON is logged at normal level and
            // counts as 1; a non-numeric first piece is logged as an error and also counts as 1.
            return 1;
        }
        try
        {
            int val = Int32.Parse(split[0]);
            return val;
        }
        catch (FormatException)
        {
            FC.Debug.LogError("Bad prize input " + s);
        }
        return 1;
    }
}
