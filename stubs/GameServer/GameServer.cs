// Stand-in for the game's server (ServerActions.SERVER_NAME): answers each action from its own state file, server.json in StandIn.ServerPath.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LitJson;
using UnityEngine;

namespace GameServerStandIn
{
	public static class GameServer
	{
		// While true every action answers "fail" (an outage).
		public static bool Failing;
		// While true the server can't be reached (the phone is offline).
		public static bool Offline;
		// While set, every request fails with this network error.
		public static string Error;

		class User
		{
			public int id, exp, money, diamonds;
			public string name, facebook_id, state;
			public List<string> devices = new List<string>();
		}

		class Help
		{
			public int in_user_id, out_user_id, help_id, help_sub_id, accepted;
			public string help_type;
		}

		class Db
		{
			public int next_id = 1;
			public List<User> users = new List<User>();
			public List<int[]> friends = new List<int[]>(), requests = new List<int[]>();
			public List<Help> helps = new List<Help>(), rewards = new List<Help>();
		}

		static readonly object Sync = new object();
		static string StateFile { get { return Path.Combine(StandIn.ServerPath, "server.json"); } }

		public static string Handle(string url, IDictionary<string, string> form)
		{
			if (Failing) return "fail";
			var p = form != null ? new Dictionary<string, string>(form) : Query(url);
			var action = Get(p, "action");
			if (action == "get_versions" || action == "get_configuration")
				return File.ReadAllText(Path.Combine(StandIn.DataPath, action.Substring(4) + ".json")).Trim();
			var device = Get(p, "device");
			if (string.IsNullOrEmpty(device)) return "fail";
			lock (Sync)
			{
				var before = File.Exists(StateFile) ? File.ReadAllText(StateFile) : "";
				var db = before == "" ? new Db() : JsonMapper.ToObject<Db>(before);
				var me = db.users.FirstOrDefault(u => u.devices.Contains(device));
				if (me == null)
				{
					me = new User { id = db.next_id++, name = device };
					me.devices.Add(device);
					db.users.Add(me);
				}
				int n;
				if (int.TryParse(Get(p, "exp"), out n)) me.exp = n;
				if (int.TryParse(Get(p, "money"), out n)) me.money = n;
				if (int.TryParse(Get(p, "diamonds"), out n)) me.diamonds = n;
				string answer;
				try { answer = Act(db, me, device, action, p); }
				catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException) { answer = "fail"; }
				var after = JsonMapper.ToJson(db);
				if (after != before)
				{
					var tmp = StateFile + "." + Environment.ProcessId;
					File.WriteAllText(tmp, after);
					File.Move(tmp, StateFile, true);
				}
				return answer;
			}
		}

		static string Act(Db db, User me, string device, string action, Dictionary<string, string> p)
		{
			User other;
			switch (action)
			{
				case "save_state":
					if (Get(p, "state") == null) return "fail";
					me.state = Get(p, "state");
					return "ok";
				case "get_friends":
					var fb = (Get(p, "friends_ids") ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
					var friends = db.users.Where(u => u != me && (Pair(db.friends, me.id, u.id) || Pair(db.friends, u.id, me.id) || u.facebook_id != null && fb.Contains(u.facebook_id))).ToList();
					return JsonMapper.ToJson(new Dictionary<string, object> {
						{ "user_friends", friends.Select(u => Row(u)).ToList() },
						{ "random_friends", db.users.Where(u => u != me && !friends.Contains(u)).OrderBy(u => Guid.NewGuid()).Take(20).Select(u => Row(u)).ToList() },
						{ "out_requests", db.requests.Where(r => r[0] == me.id).Select(r => Request(db, r, r[1])).ToList() },
						{ "in_requests", db.requests.Where(r => r[1] == me.id).Select(r => Request(db, r, r[0])).ToList() } });
				case "get_help_requests":
					var ids = (Get(p, "user_ids") ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();
					return JsonMapper.ToJson(new Dictionary<string, object> {
						{ "my_help_requests", db.helps.Where(h => h.in_user_id == me.id && h.out_user_id == 0).Select(h => HelpRow(db, h, 0)).ToList() },
						{ "helps_to_me", db.helps.Where(h => h.in_user_id == me.id && h.out_user_id != 0 && h.accepted == 0).Select(h => HelpRow(db, h, h.out_user_id)).ToList() },
						{ "friend_help_requests", db.helps.Where(h => ids.Contains(h.in_user_id) && h.accepted == 0).Select(h => HelpRow(db, h, h.in_user_id)).ToList() },
						{ "help_rewards", db.rewards.Where(h => h.out_user_id == me.id).Select(h => HelpRow(db, h, h.in_user_id)).ToList() } });
				case "get_user_location":
					other = Find(db, p);
					return other != null && other.state != null ? other.state : "fail";
				case "add_friend":
					other = Find(db, p);
					if (other == null || other == me) return "fail";
					if (Pair(db.friends, me.id, other.id) || Pair(db.friends, other.id, me.id)) return "1";
					if (Pair(db.requests, other.id, me.id))
					{
						db.requests.RemoveAll(r => r[0] == other.id && r[1] == me.id);
						db.friends.Add(new[] { me.id, other.id });
						return "1";
					}
					if (!Pair(db.requests, me.id, other.id)) db.requests.Add(new[] { me.id, other.id });
					return "0";
				case "remove_friend":
					var id = int.Parse(Get(p, "friend_id"));
					Predicate<int[]> between = r => r[0] == me.id && r[1] == id || r[0] == id && r[1] == me.id;
					db.friends.RemoveAll(between);
					db.requests.RemoveAll(between);
					return "ok";
				case "request_help":
					var help = Object(p, me.id, 0);
					db.helps.RemoveAll(h => Same(h, help) && h.accepted == 1);
					if (!db.helps.Any(h => Same(h, help))) db.helps.Add(help);
					return "ok";
				case "help_user":
					var asked = Object(p, int.Parse(Get(p, "friend_id")), 0);
					var open = db.helps.FirstOrDefault(h => Same(h, asked) && h.out_user_id == 0);
					if (open == null) return "0";
					open.out_user_id = me.id;
					return "ok";
				case "accept_user_help":
					var given = Object(p, me.id, int.Parse(Get(p, "friend_id")));
					var done = db.helps.FirstOrDefault(h => Same(h, given) && h.out_user_id == given.out_user_id && h.accepted == 0);
					if (done == null) return "0";
					done.accepted = given.accepted = 1;
					db.rewards.Add(given);
					return "ok";
				case "remove_user_help":
					var mine = Object(p, me.id, 0);
					db.helps.RemoveAll(h => Same(h, mine));
					return "ok";
				case "take_help_reward":
					var reward = Object(p, int.Parse(Get(p, "friend_id")), me.id);
					db.rewards.RemoveAll(h => Same(h, reward) && h.out_user_id == me.id);
					return "ok";
				case "set_facebook_id":
					var facebookId = Get(p, "facebook_id");
					if (string.IsNullOrEmpty(facebookId)) return "fail";
					other = db.users.FirstOrDefault(u => u != me && u.facebook_id == facebookId);
					if (other == null)
					{
						me.facebook_id = facebookId;
						return "ok";
					}
					return JsonMapper.ToJson(new Dictionary<string, object> { { "save_name", other.name }, { "save", other.state }, { "exp", other.exp }, { "money", other.money }, { "diamonds", other.diamonds } });
				case "pick_save":
					var saveName = Get(p, "save_name");
					if (string.IsNullOrEmpty(saveName)) return "fail";
					if (saveName != device)
					{
						other = db.users.FirstOrDefault(u => u.name == saveName);
						if (other == null) return "fail";
						me.devices.Remove(device);
						other.devices.Add(device);
						me = other;
					}
					var linked = Get(p, "facebook_id");
					if (!string.IsNullOrEmpty(linked))
					{
						foreach (var u in db.users) if (u.facebook_id == linked) u.facebook_id = null;
						me.facebook_id = linked;
					}
					return "ok";
				case "delete_save":
					db.users.Remove(me);
					db.friends.RemoveAll(r => r.Contains(me.id));
					db.requests.RemoveAll(r => r.Contains(me.id));
					db.helps.RemoveAll(h => h.in_user_id == me.id);
					db.rewards.RemoveAll(h => h.in_user_id == me.id || h.out_user_id == me.id);
					return "ok";
			}
			return "fail";
		}

		static Dictionary<string, string> Query(string url)
		{
			var d = new Dictionary<string, string>();
			var q = url.IndexOf('?');
			if (q >= 0)
				foreach (var part in url.Substring(q + 1).Split('&'))
				{
					var e = part.IndexOf('=');
					if (e > 0) d[Uri.UnescapeDataString(part.Substring(0, e))] = Uri.UnescapeDataString(part.Substring(e + 1));
				}
			return d;
		}

		static string Get(Dictionary<string, string> p, string key)
		{
			string v;
			return p.TryGetValue(key, out v) ? v : null;
		}

		static User Find(Db db, Dictionary<string, string> p)
		{
			var id = int.Parse(Get(p, "friend_id"));
			return db.users.FirstOrDefault(u => u.id == id);
		}

		static bool Pair(List<int[]> list, int a, int b)
		{
			return list.Any(r => r[0] == a && r[1] == b);
		}

		static Help Object(Dictionary<string, string> p, int requester, int helper)
		{
			var type = Get(p, "object_type");
			if (string.IsNullOrEmpty(type)) throw new FormatException();
			return new Help { help_type = type, help_id = int.Parse(Get(p, "object_id")), help_sub_id = int.Parse(Get(p, "object_sub_id")), in_user_id = requester, out_user_id = helper };
		}

		static bool Same(Help a, Help b)
		{
			return a.in_user_id == b.in_user_id && a.help_type == b.help_type && a.help_id == b.help_id && a.help_sub_id == b.help_sub_id;
		}

		static Dictionary<string, object> Row(User u)
		{
			long fb;
			return new Dictionary<string, object> { { "id", u.id }, { "exp", u.exp }, { "facebook_id", long.TryParse(u.facebook_id, out fb) ? (object)fb : null } };
		}

		static Dictionary<string, object> Request(Db db, int[] r, int otherId)
		{
			var row = Row(db.users.FirstOrDefault(u => u.id == otherId) ?? new User { id = otherId });
			row["out_user_id"] = r[0];
			row["in_user_id"] = r[1];
			row["accepted"] = 0;
			return row;
		}

		static Dictionary<string, object> HelpRow(Db db, Help h, int otherId)
		{
			var row = Row(db.users.FirstOrDefault(u => u.id == otherId) ?? new User { id = otherId });
			row["help_type"] = h.help_type;
			row["help_id"] = h.help_id;
			row["help_sub_id"] = h.help_sub_id;
			row["out_user_id"] = h.out_user_id;
			row["in_user_id"] = h.in_user_id;
			row["accepted"] = h.accepted;
			return row;
		}
	}
}
