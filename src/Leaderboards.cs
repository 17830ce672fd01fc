/*
 * Keeps one paged, cached board per leaderboard type and reports every result through a static
 * event instead of a return value. GetLeaderboard serves a fresh cache, or discards the board and
 * requests the first page. UpdateLeaderBoard requests the next page unless one is already in
 * flight or the board is known to be complete. Load sends the request with the held row count as
 * skip; its callbacks parse the JSON array, append the page, mark the board complete on a short
 * page and raise the event.
 */
using System;
using System.Collections.Generic;
using SimpleJson;

/// <summary>
/// The leaderboards (all players, the player's friends), loaded in pages of GameConfig.PaginationLimit
/// and kept for GameConfig.LeaderboardRefreshTime. Results go out through OnGetLeaderboard (null on
/// failure or when there is nothing more to load). Reply: an array of {"position","name","level",
/// "honor","dynamics","profileId","clid","clanIc","clanNm"}.
/// </summary>
public class Leaderboards
{
    public delegate void GotLeaderboard(LeaderboardType type, List<LeaderboardEntry> data, bool isUpdate);
    public static event GotLeaderboard OnGetLeaderboard;

    /// <summary>
    /// Reset swaps in a new instance, so code must read Instance again afterwards. A reply still
    /// pending writes into a Board of the old instance but still raises the static event.
    /// </summary>
    private static Leaderboards instance;

    public static Leaderboards Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new Leaderboards();
            }
            return instance;
        }
    }

    /// <summary>
    /// Per-type paging state. loading blocks overlapping requests, and complete stops further ones.
    /// </summary>
    private class Board
    {
        public List<LeaderboardEntry> entries = new List<LeaderboardEntry>();
        public DateTime time;
        public bool loading;
        public bool complete;
    }

    private readonly Dictionary<LeaderboardType, Board> boards = new Dictionary<LeaderboardType, Board>();

    public void Reset()
    {
        instance = new Leaderboards();
    }

    private Board GetBoard(LeaderboardType type)
    {
        Board board;
        if (!boards.TryGetValue(type, out board))
        {
            boards[type] = board = new Board();
        }
        return board;
    }

    /// <summary>The first page(s): from the cache while it is fresh, else loaded anew.</summary>
    public void GetLeaderboard(LeaderboardType type)
    {
        var board = GetBoard(type);
        // The cache is reused only if it holds rows and its latest page arrived within
        // LeaderboardRefreshTime. The listener gets a copy of the list, so changing it leaves the
        // cache untouched.
        if (board.entries.Count > 0 && ServerTime.Instance.Now().Subtract(board.time) < GameConfig.LeaderboardRefreshTime)
        {
            Raise(type, new List<LeaderboardEntry>(board.entries), false);
            return;
        }
        // A new Board replaces the old one, clearing loading and complete. A reply still pending
        // for the old board updates that detached object, though it still raises the event.
        boards[type] = new Board();
        Load(type, false);
    }

    /// <summary>The next page, appended.</summary>
    public void UpdateLeaderBoard(LeaderboardType type)
    {
        var board = GetBoard(type);
        // While a page is in flight, further calls do nothing and raise no event.
        if (board.loading)
        {
            return;
        }
        if (board.complete)
        {
            // A completed board answers at once with null data and sends no request.
            Raise(type, null, true);
            return;
        }
        Load(type, true);
    }

    private void Load(LeaderboardType type, bool isUpdate)
    {
        var board = GetBoard(type);
        board.loading = true;
        var limit = GameConfig.PaginationLimit;
        NetworkManager.RequestCallback callback = (response, code) =>
        {
            // The callback closes over this board object, not the dictionary entry, so it always
            // writes to the board that sent the request.
            board.loading = false;
            var page = new List<LeaderboardEntry>();
            // A null result leaves the loop skipped and gives an empty page.
            var array = SimpleJson.SimpleJson.DeserializeObject<JsonArray>(response);
            for (int i = 0; array != null && i < array.Count; i++)
            {
                page.Add(Parse((JsonObject)array[i]));
            }
            // A short page marks the end. With a limit of 20, a page of 13 rows sets complete. A
            // page of exactly 20 leaves it open, so one more request may come back with 0 rows and
            // only then complete the board.
            board.complete = page.Count < limit;
            board.time = ServerTime.Instance.Now();
            // time records the latest page's arrival, so each appended page restarts the cache's
            // age.
            board.entries.AddRange(page);
            Raise(type, page, isUpdate);
        };
        NetworkManager.RequestCallbackError callbackError = (response, code) =>
        {
            board.loading = false;
            Raise(type, null, isUpdate);
            return false;
        };
        if (type == LeaderboardType.Friends)
        {
            // The first page sends the friends' ids; later pages only their CRC.
            NetworkManager.Instance.GetLeaderboardFriends(board.entries.Count, limit, board.entries.Count > 0, callback, callbackError);
        }
        else
        {
            // skip is the row count already held, so with a limit of 20 the requests ask from 0,
            // then 20, then 40.
            NetworkManager.Instance.GetLeaderboardAll(board.entries.Count, limit, callback, callbackError);
        }
    }

    private static void Raise(LeaderboardType type, List<LeaderboardEntry> data, bool isUpdate)
    {
        if (OnGetLeaderboard != null)
        {
            OnGetLeaderboard(type, data, isUpdate);
        }
    }

    private static LeaderboardEntry Parse(JsonObject json)
    {
        return new LeaderboardEntry
        {
            position = json.Get<int>("position"),
            name = json.Get<string>("name"),
            level = json.Get<int>("level"),
            honor = json.Get<int>("honor"),
            dynamics = json.Get<int>("dynamics"),
            profileId = json.Get<string>("profileId"),
            clid = json.Get<int>("clid"),
            clanIc = json.Get<int>("clanIc"),
            clanNm = json.Get<string>("clanNm")
        };
    }
}
