// A plain stand-in for Decal, the game client's plug-in host, and for the game: only what Spender
// and the host's part of loading it call. Each plug-in that is loaded gets a game of its own.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Decal.Adapter.Wrappers;
using Decal.Filters;

namespace Decal.Adapter
{
	// What the host's attributes name: controls, events, a filter or the view.
	public class NamesAttribute(params string[] names) : Attribute
	{
		public string[] Names = names;
	}

	public class WireUpBaseEventsAttribute : Attribute;
	public class ViewAttribute(string resource) : NamesAttribute(resource);
	public class ControlReferenceAttribute(string control) : NamesAttribute(control);
	public class ControlReferenceArrayAttribute(string[] controls) : NamesAttribute(controls);
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public class ControlEventAttribute(string control, string evt) : NamesAttribute(control, evt);
	public class BaseEventAttribute(string evt, string filter) : NamesAttribute(evt, filter);

	public class ControlEventArgs : EventArgs { public int Id; }
	public class IndexChangeEventArgs : ControlEventArgs { public int Index; }

	public class PluginHost { public Character Actions; }

	public class PluginCore
	{
		public CharacterFilter CharacterFilter = new();
		public object FileService = new FileService();
	}

	public abstract class PluginBase
	{
		const BindingFlags members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		public PluginCore Core = new();
		public PluginHost Host = new();
		public Dictionary<string, ControlWrapper> Controls = new();

		protected PluginBase() { Host.Actions = new Character(Core.CharacterFilter, (FileService)Core.FileService); }

		protected abstract void Startup();
		protected abstract void Shutdown();

		// The host's part of loading: builds the view that [View] names, sets the control fields,
		// hooks the handlers, then calls Startup.
		public void Load()
		{
			Type type = GetType();
			XDocument view = XDocument.Load(type.Assembly.GetManifestResourceStream(type.GetCustomAttribute<ViewAttribute>().Names[0]));
			foreach (XElement element in view.Descendants("control").Where(element => element.Attribute("name") != null))
			{
				ControlWrapper control = (string)element.Attribute("progid") switch
				{
					"DecalControls.Choice" => new ChoiceWrapper(),
					"DecalControls.Slider" => new SliderWrapper(),
					"DecalControls.StaticText" => new StaticWrapper(),
					"DecalControls.PushButton" => new PushButtonWrapper(),
				};
				control.Id = Controls.Count;
				Controls[(string)element.Attribute("name")] = control;
			}
			foreach (FieldInfo field in type.GetFields(members))
			{
				NamesAttribute names = field.GetCustomAttribute<NamesAttribute>();
				if (names == null)
					continue;
				Array controls = Array.CreateInstance(field.FieldType.GetElementType() ?? field.FieldType, names.Names.Length);
				Array.Copy(names.Names.Select(name => Controls[name]).ToArray(), controls, controls.Length);
				field.SetValue(this, field.FieldType.IsArray ? controls : controls.GetValue(0));
			}
			bool baseEvents = type.IsDefined(typeof(WireUpBaseEventsAttribute));
			foreach (MethodInfo method in type.GetMethods(members))
			{
				foreach (ControlEventAttribute control in method.GetCustomAttributes<ControlEventAttribute>())
					Hook(Controls[control.Names[0]], control.Names[1], method);
				BaseEventAttribute filter = method.GetCustomAttribute<BaseEventAttribute>();
				if (baseEvents && filter != null)
					Hook(typeof(PluginCore).GetField(filter.Names[1]).GetValue(Core), filter.Names[0], method);
			}
			Startup();
		}

		void Hook(object source, string name, MethodInfo method)
		{
			EventInfo e = source.GetType().GetEvent(name);
			e.AddEventHandler(source, Delegate.CreateDelegate(e.EventHandlerType, this, method));
		}
	}
}

namespace Decal.Adapter.Wrappers
{
	public enum VitalType { }
	public enum AttributeType { }
	public enum SkillType { }
	public enum PlayerXPEventType { Unassigned }

	public class ChangeExperienceEventArgs : EventArgs { public PlayerXPEventType Type; }

	// A control of the view; Use(n) does what the player does to it.
	public class ControlWrapper
	{
		public int Id;
		public virtual void Use(int n) { }
	}

	public class StaticWrapper : ControlWrapper { public string Text = ""; }

	public class ChoiceWrapper : ControlWrapper
	{
		public List<string> Text = new();
		public List<object> Data = new();
		public event EventHandler<IndexChangeEventArgs> Change;

		public void Add(string text, object data)
		{
			Text.Add(text);
			Data.Add(data);
		}

		// Picks item n, if the choice holds it.
		public override void Use(int n)
		{
			if (n >= 0 && n < Text.Count)
				Change?.Invoke(this, new IndexChangeEventArgs { Id = Id, Index = n });
		}
	}

	public class SliderWrapper : ControlWrapper
	{
		public int Minimum, Maximum, SliderPostition;
		public event EventHandler<IndexChangeEventArgs> Change;

		// Drags the slider to n, kept within its range.
		public override void Use(int n)
		{
			SliderPostition = Math.Max(Minimum, Math.Min(Maximum, n));
			Change?.Invoke(this, new IndexChangeEventArgs { Id = Id, Index = SliderPostition });
		}
	}

	public class PushButtonWrapper : ControlWrapper
	{
		public event EventHandler<ControlEventArgs> Click;
		public override void Use(int n) { Click?.Invoke(this, new ControlEventArgs { Id = Id }); }
	}

	public class CharacterFilter
	{
		public long UnassignedXP = 800;
		public event EventHandler LoginComplete;
		public event EventHandler<ChangeExperienceEventArgs> ChangeExperience;

		public void Login() { LoginComplete?.Invoke(this, EventArgs.Empty); }

		internal void Spend(long xp)
		{
			UnassignedXP -= xp;
			ChangeExperience?.Invoke(this, new ChangeExperienceEventArgs { Type = PlayerXPEventType.Unassigned });
		}
	}

	// The game's character. Each vital, attribute (Ids 1 to 6) and skill stands at level Id % 4 + 1
	// of its table, with that level's XP; a skill's train level is Id % 3 + 1.
	public class Character
	{
		public Dictionary<VitalType, int> VitalClicks = new();
		public Dictionary<VitalType, long> VitalTotalXP = new();
		public Dictionary<AttributeType, int> AttributeClicks = new();
		public Dictionary<AttributeType, long> AttributeTotalXP = new();
		public Dictionary<SkillType, int> SkillClicks = new(), SkillTrainLevel = new();
		public Dictionary<SkillType, long> SkillTotalXP = new();
		readonly CharacterFilter filter;
		readonly LevelTables tables;

		public Character(CharacterFilter filter, FileService files)
		{
			this.filter = filter;
			tables = files.LevelTables;
			for (int id = 1; id <= 6; ++id)
			{
				VitalClicks[(VitalType)id] = AttributeClicks[(AttributeType)id] = id % 4 + 1;
				VitalTotalXP[(VitalType)id] = tables.VitalXP[id % 4 + 1];
				AttributeTotalXP[(AttributeType)id] = tables.AttributeXP[id % 4 + 1];
			}
			foreach (Entry entry in files.SkillTable.Where(entry => entry != null))
			{
				SkillType skill = (SkillType)entry.Id;
				SkillClicks[skill] = entry.Id % 4 + 1;
				SkillTrainLevel[skill] = entry.Id % 3 + 1;
				SkillTotalXP[skill] = SkillTable(skill)[entry.Id % 4 + 1];
			}
		}

		RawTable<long> SkillTable(SkillType skill)
		{
			return SkillTrainLevel[skill] == 3 ? tables.SpecializedSkillXP : tables.TrainedSkillXP;
		}

		public void AddVitalExperience(VitalType vital, int xp) { Add(VitalClicks, VitalTotalXP, vital, tables.VitalXP, xp); }
		public void AddAttributeExperience(AttributeType attribute, int xp) { Add(AttributeClicks, AttributeTotalXP, attribute, tables.AttributeXP, xp); }
		public void AddSkillExperience(SkillType skill, int xp) { Add(SkillClicks, SkillTotalXP, skill, SkillTable(skill), xp); }

		// Adds the XP to the total, sets the level to the highest that the table reaches with it, and
		// takes the XP from the unassigned XP.
		void Add<T>(Dictionary<T, int> clicks, Dictionary<T, long> total, T key, RawTable<long> table, int xp)
		{
			total[key] += xp;
			clicks[key] = table.FindLastIndex(levelXp => levelXp <= total[key]);
			filter.Spend(xp);
		}
	}
}

namespace Decal.Filters
{
	public interface IIdNameTableEntry
	{
		int Id { get; }
		string Name { get; }
	}

	public class Entry(int id, string name) : IIdNameTableEntry
	{
		public int Id => id;
		public string Name => name;
	}

	public class Vital(int id, string name) : Entry(id, name);

	// A table of the game's files: an empty slot holds null.
	public class RawTable<T> : List<T>
	{
		public int Length => Count;
	}

	public class IdNameTable<T> : RawTable<T>;

	// The XP that each of 11 levels takes in all: k * n * (n + 1) at level n, k set per table.
	public class LevelTables
	{
		public RawTable<long> VitalXP = Levels(10), AttributeXP = Levels(20), TrainedSkillXP = Levels(30), SpecializedSkillXP = Levels(15);

		static RawTable<long> Levels(long k)
		{
			RawTable<long> table = new();
			table.AddRange(Enumerable.Range(0, 11).Select(n => k * n * (n + 1)));
			return table;
		}
	}

	public class FileService
	{
		public IdNameTable<Vital> VitalTable = new() { new Vital(1, "Maximum Health"), new Vital(2, "Health"),
			new Vital(3, "Maximum Stamina"), new Vital(4, "Stamina"), new Vital(5, "Maximum Mana"), new Vital(6, "Mana") };
		public IdNameTable<Entry> AttributeTable = new() { new Entry(1, "Strength"), new Entry(2, "Endurance"),
			new Entry(3, "Quickness"), new Entry(4, "Coordination"), new Entry(5, "Focus"), new Entry(6, "Self") };
		public IdNameTable<Entry> SkillTable = new() { new Entry(0, "Invalid"), new Entry(6, "Melee Defense"),
			null, new Entry(7, "Missile Defense"), new Entry(14, "Arcane Lore") };
		public LevelTables LevelTables = new();
	}
}
