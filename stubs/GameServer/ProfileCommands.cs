// Stand-in of the game's server: the commands on a player's profile (nickname, characters, power-ups and slots, pieces, coins) and the leaderboards, priced from the client's catalogue.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Data;
using LeopotamGroup.Network;
using LeopotamGroup.Serialization;

namespace GameServer
{
    public partial class Server
    {
        const string HackAttempt = "hack attempt";
        const string NotEnoughCoins = "not enough coins";
        const int PiecesPerArtefact = 4;
        // GamePlay.Match.MatchStatusEnum
        const int Win = 1;
        const int Lose = -1;
        const int Retreat = -2;

        string ChangeNickname(Connection client, string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return "Nickname empty.";
            }
            Account owner = FindAccount(name);
            if (owner != null && owner != client.Account)
            {
                return "Nickname already taken.";
            }
            client.Account.Profile.Nickname = name;
            client.Account.Profile.Chances = 0;
            return string.Empty;
        }

        string BuyNicknameChange(Connection client, string payload)
        {
            client.Account.Profile.Chances++;
            return string.Empty;
        }

        string BuyUnit(Connection client, string payload)
        {
            PlayerProfile profile = client.Account.Profile;
            UnitItem unit = FindUnit(payload);
            if (unit == null || profile.Units.Contains(unit.ID_INT) || profile.Coins < unit.CoinsPrice)
            {
                return HackAttempt;
            }
            profile.Coins -= unit.CoinsPrice;
            profile.Units.Add(unit.ID_INT);
            profile.ActiveUnit = unit.ID_INT;
            return Reply("activeUnit", profile.ActiveUnit, "units", profile.Units, "coins", profile.Coins);
        }

        string ActivateUnit(Connection client, string payload)
        {
            PlayerProfile profile = client.Account.Profile;
            UnitItem unit = FindUnit(payload);
            if (unit != null && profile.Units.Contains(unit.ID_INT))
            {
                profile.ActiveUnit = unit.ID_INT;
            }
            return Reply("activeUnit", profile.ActiveUnit, "units", profile.Units);
        }

        string UnlockUnit(Connection client, string payload)
        {
            PlayerProfile profile = client.Account.Profile;
            UnitItem unit = FindUnit(payload);
            if (unit == null || string.IsNullOrEmpty(unit.IapItemID))
            {
                return HackAttempt;
            }
            if (!profile.Units.Contains(unit.ID_INT))
            {
                profile.Units.Add(unit.ID_INT);
            }
            profile.ActiveUnit = unit.ID_INT;
            return Reply("activeUnit", profile.ActiveUnit, "units", profile.Units);
        }

        // The payload is the units' IDs as a JSON array; those unlocked with money are added.
        string UnlockUnits(Connection client, string payload)
        {
            PlayerProfile profile = client.Account.Profile;
            foreach (int id in JsonSerialization.Deserialize<int[]>(payload))
            {
                UnitItem unit = Array.Find(ItemsCollection.Units, item => item.ID_INT == id);
                if (unit != null && !string.IsNullOrEmpty(unit.IapItemID) && !profile.Units.Contains(id))
                {
                    profile.Units.Add(id);
                }
            }
            return Reply("units", profile.Units);
        }

        string BuyPowerup(Connection client, string payload)
        {
            PlayerProfile profile = client.Account.Profile;
            Item powerup = FindItem(ItemsCollection.Powerups, Command(payload));
            if (!profile.Powerups.Contains(powerup.ID_INT))
            {
                if (profile.Coins < powerup.Price)
                {
                    return NotEnoughCoins;
                }
                profile.Coins -= (int) powerup.Price;
                profile.Powerups.Add(powerup.ID_INT);
            }
            return Reply("coins", profile.Coins, "powerups", profile.Powerups);
        }

        string EquipPowerup(Connection client, string payload)
        {
            NetworkMessage body = JsonSerialization.Deserialize<NetworkMessage>(payload);
            PlayerProfile profile = client.Account.Profile;
            int powerup = FindItem(ItemsCollection.Powerups, body.Command).ID_INT;
            if (body.Payload != "1")
            {
                profile.EquippedPowerups.Remove(powerup);
            }
            else if (profile.Powerups.Contains(powerup) && !profile.EquippedPowerups.Contains(powerup))
            {
                profile.EquippedPowerups.Add(powerup);
            }
            return Reply("res", profile.EquippedPowerups);
        }

        string ConsumePowerup(Connection client, string payload)
        {
            PlayerProfile profile = client.Account.Profile;
            int powerup = FindItem(ItemsCollection.Powerups, Command(payload)).ID_INT;
            profile.Powerups.Remove(powerup);
            profile.EquippedPowerups.Remove(powerup);
            return Reply("pus", profile.Powerups, "eqs", profile.EquippedPowerups);
        }

        string BuySlot(Connection client, string payload)
        {
            PlayerProfile profile = client.Account.Profile;
            Item slot = FindItem(ItemsCollection.Extensions, Command(payload));
            if (slot.ID_INT == profile.NewSlots + 1)
            {
                if (profile.Coins < slot.Price)
                {
                    return NotEnoughCoins;
                }
                profile.Coins -= (int) slot.Price;
                profile.NewSlots = slot.ID_INT;
            }
            return Reply("coins", profile.Coins, "newSlots", profile.NewSlots);
        }

        string AddPiece(Connection client, string payload)
        {
            NetworkMessage body = JsonSerialization.Deserialize<NetworkMessage>(payload);
            PlayerProfile profile = client.Account.Profile;
            Item artefact = FindItem(ItemsCollection.Artefacts, body.Command);
            List<int> pieces = new List<int>(profile.GetUsedPieces(artefact.ID_INT));
            int count = ArtefactCount(profile, artefact.ID_INT);
            int piece = Int(body.Payload);
            if (piece >= 0 && piece < PiecesPerArtefact && !pieces.Contains(piece))
            {
                pieces.Add(piece);
                client.Account.Statistics.NoPieces++;
                if (pieces.Count == PiecesPerArtefact)
                {
                    pieces.Clear();
                    count++;
                }
                profile.UpdateArtefactData(ItemsCollectionUtils.GetArtefactPieceForArtefact(artefact).ID_INT, count, pieces.ToArray());
            }
            return Reply("count", count, "pieces", pieces);
        }

        string SellPiece(Connection client, string payload)
        {
            NetworkMessage body = JsonSerialization.Deserialize<NetworkMessage>(payload);
            PlayerProfile profile = client.Account.Profile;
            Item artefact = FindItem(ItemsCollection.Artefacts, body.Command);
            Item piece = ItemsCollectionUtils.GetArtefactPieceForArtefact(artefact);
            List<int> pieces = new List<int>(profile.GetUsedPieces(artefact.ID_INT));
            if (pieces.Remove(Int(body.Payload)))
            {
                profile.Coins += (int) piece.Price;
                profile.UpdatePiecesArray(piece.ID_INT, pieces.ToArray());
            }
            return Reply("coins", profile.Coins, "pieces", pieces);
        }

        string SellArtefact(Connection client, string payload)
        {
            PlayerProfile profile = client.Account.Profile;
            Item artefact = FindItem(ItemsCollection.Artefacts, Command(payload));
            int count = ArtefactCount(profile, artefact.ID_INT);
            if (count > 0)
            {
                count--;
                profile.Coins += (int) artefact.Price;
                profile.UpdateArtefactsCount(artefact.ID_INT, count);
            }
            return Reply("coins", profile.Coins, "artefacts", count);
        }

        string AddCoins(Connection client, string payload)
        {
            client.Account.Profile.Coins += Int(Command(payload));
            return Reply("coins", client.Account.Profile.Coins);
        }

        string EarnCoins(Connection client, string payload)
        {
            int coins = Int(Command(payload));
            client.Account.Profile.Coins += coins;
            client.Account.Profile.EarnedCoins += coins;
            return null;
        }

        string ConsumeEarnedCoins(Connection client, string payload)
        {
            client.Account.Profile.EarnedCoins = 0;
            return null;
        }

        string BuyIapDone(Connection client, string payload)
        {
            return ItemsCollectionUtils.GetIapItem(Command(payload)) != null ? string.Empty : HackAttempt;
        }

        string SubmitMatchResult(Connection client, string payload)
        {
            Statistics statistics = client.Account.Statistics;
            int result = Int(Command(payload));
            if (result == Win)
            {
                statistics.NoWins++;
            }
            else if (result == Lose)
            {
                statistics.NoLoses++;
            }
            else if (result == Retreat)
            {
                statistics.NoRetreats++;
            }
            return string.Empty;
        }

        string GetTopTen(Connection client, string type)
        {
            List<string> topTen = new List<string>();
            foreach (Account account in Leaderboard(client.Account, type).Take(10))
            {
                topTen.Add(account.DisplayName);
                topTen.Add(account.Statistics.NoWins.ToString(CultureInfo.InvariantCulture));
            }
            return Reply("TopTen", topTen);
        }

        string GetRank(Connection client, string payload)
        {
            NetworkMessage body = JsonSerialization.Deserialize<NetworkMessage>(payload);
            Account account = FindAccount(body.Command) ?? client.Account;
            return Reply("rank", Leaderboard(account, body.Payload).IndexOf(account), "score", account.Statistics.NoWins);
        }

        // A win scores one point; the Country and City boards hold the players of the same country (and city).
        List<Account> Leaderboard(Account player, string type)
        {
            return _accounts.Values
                .Where(a => type == "1" || a.Profile.Country == player.Profile.Country && (type == "2" || a.Profile.City == player.Profile.City))
                .OrderByDescending(a => a.Statistics.NoWins)
                .ToList();
        }

        static int ArtefactCount(PlayerProfile profile, int artefact)
        {
            return artefact == ItemsCollection.Ankh.ID_INT ? profile.Ankhes : artefact == ItemsCollection.Scarab.ID_INT ? profile.Scarabs : profile.SacredTablets;
        }

        static UnitItem FindUnit(string payload)
        {
            string id = JsonSerialization.Deserialize<NetworkMessage>(payload).Payload;
            return Array.Find(ItemsCollection.Units, unit => unit.ID == id);
        }

        // An id outside the catalogue throws, so the request gets no reply.
        static T FindItem<T>(T[] items, string id) where T : CommonDataItem
        {
            return Array.Find(items, item => item.ID == id) ?? throw new KeyNotFoundException(id);
        }

        static string Command(string payload)
        {
            return JsonSerialization.Deserialize<NetworkMessage>(payload).Command;
        }

        static int Int(string text)
        {
            return int.Parse(text, CultureInfo.InvariantCulture);
        }

        static string Reply(params object[] namesAndValues)
        {
            Dictionary<string, object> reply = new Dictionary<string, object>();
            for (int i = 0; i < namesAndValues.Length; i += 2)
            {
                reply.Add((string) namesAndValues[i], namesAndValues[i + 1]);
            }
            return JsonSerialization.Serialize(reply);
        }
    }
}
