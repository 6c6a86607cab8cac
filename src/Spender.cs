/*
 * Lets the player pick a vital, attribute or skill, choose a target level on a slider, and spend
 * unassigned XP to reach it. Startup fills the three choice lists and copies the level XP tables
 * into uint arrays. OnChoice then stores the chosen table, spend delegate, current level and total
 * XP, which OnSlider uses to preview the cost and OnSpend uses to check and apply it. Unspent XP
 * is read at login and again whenever the unassigned XP changes. Nothing is spent until a
 * successful OnChoice has set xpFunc.
 */
using System;
using Decal.Adapter;
using Decal.Adapter.Wrappers;
using Decal.Filters;


namespace Melreno.DecalDev.Plugins.XPender
{
	[WireUpBaseEvents]
	[View("xPender.xml")]

	public class Spender : PluginBase
	{
		/// <summary>
		/// Array positions 0, 1 and 2 match the FillChoice indices in Startup and the args.Id cases
		/// in OnChoice.
		/// </summary>
		[ControlReferenceArray( new string[] {"chVital","chAttrib","chSkill"} )]
		private ChoiceWrapper[] choices;

        [ControlReferenceAttribute( "slInc" )]
        SliderWrapper slider;
		[ControlReferenceAttribute( "stSelected" )]
		StaticWrapper staticSelected;
		[ControlReferenceAttribute( "stLevel" )]
		StaticWrapper staticLevel;
		[ControlReferenceAttribute( "stLevel2" )]
		StaticWrapper staticLevel2;
		[ControlReferenceAttribute( "stXP" )]
		StaticWrapper staticXp;
		[ControlReferenceAttribute( "stXP2" )]
		StaticWrapper staticXp2;
		[ControlReferenceAttribute( "stUnspentXP" )]
		StaticWrapper staticUnspentXp;

		FileService fileService;

		/// <summary>
		/// OnChoice binds this delegate to the method for the chosen category, so OnSpend needs no
		/// switch of its own.
		/// </summary>
		delegate void SpendXpFunc( int skill, uint xp );
		SpendXpFunc xpFunc;

		int selectedChoice;
		int selectedSkill;
		int selectedSkillLevel;
		/// <summary>
		/// Total XP of the selection as read from Host.Actions when it was chosen, or the table
		/// value after a spend.
		/// </summary>
		uint selectedSkillXp;
		UInt64 unspentXp;

		uint[] skillSpecXpTable;
		uint[] skillTrainXpTable;
		uint[] vitalXpTable;
		uint[] attribXpTable;
		/// <summary>
		/// Indexed by level; each entry is subtracted from total XP, so it is the total XP needed
		/// for that level.
		/// </summary>
		uint[] selectedXpTable;

		void FillChoice<T>( IdNameTable<T> table, int choiceIndex) where T : IIdNameTableEntry
		{
			ChoiceWrapper choice = choices[choiceIndex];
			for (int i = 0; i < table.Length; ++i)
			{
				T entry = table[i];
				if (entry == null)
					continue;

				if (entry.Name.StartsWith("Invalid"))
					continue;

				// Vital entries with an even Id are never added to the list.
				if (entry.GetType() == typeof(Vital) &&
					entry.Id % 2 == 0 )
					continue;

				// The Id is stored as item data, and OnChoice reads it back as selectedSkill.
				choice.Add(entry.Name, entry.Id);
			}
		}

		uint[] FillArray( RawTable<long> table )
		{
			uint[] arr = new uint[table.Length];
			for( int i = 0; i < table.Length; ++i )
			{
				arr[i] = (uint)table[i];
			}
			return arr;
		}

		void SpendAttribXp( int skill, uint xp )
		{
            Host.Actions.AddAttributeExperience( (Decal.Adapter.Wrappers.AttributeType)skill, (int)xp );
		}
		void SpendVitalXp( int skill, uint xp )
		{
            Host.Actions.AddVitalExperience( (Decal.Adapter.Wrappers.VitalType)skill, (int)xp );
		}
		void SpendSkillXp( int skill, uint xp )
		{
            Host.Actions.AddSkillExperience( (Decal.Adapter.Wrappers.SkillType)skill, (int)xp );
		}

        [ControlEvent("slInc", "Change" )]
		void OnSlider( object sender, IndexChangeEventArgs args )
		{
            // This label updates even with no table selected, for example for an untrained skill.
            staticLevel2.Text = args.Index.ToString();

			if ( selectedXpTable == null )
			{
				return;
			}

			// Signed, so a target level below the current total XP shows a negative cost.
			long deltaXp = (long)selectedXpTable[args.Index] - selectedSkillXp;
			staticXp2.Text = deltaXp.ToString();
		}

        [ControlEvent("chAttrib", "Change" )]
        [ControlEvent( "chVital", "Change" )]
        [ControlEvent( "chSkill", "Change" )]
        void OnChoice( object sender, IndexChangeEventArgs args )
		{
			int trainLevel=0;
			// These resets leave OnSlider and OnSpend inert if the selection below is rejected.
			xpFunc = null;
			selectedXpTable = null;

			staticLevel2.Text = "0";
			staticXp2.Text = "0";

			ChoiceWrapper choice = (ChoiceWrapper)sender;
			selectedChoice = args.Id;
			selectedSkill = (int)choice.Data[args.Index];
			staticSelected.Text = choice.Text[args.Index];

			// The slider is moved to 0 before its Maximum changes.
			slider.SliderPostition = 0;

			switch( args.Id )
			{
			case 0:
				xpFunc = new SpendXpFunc( SpendVitalXp );
				selectedXpTable = vitalXpTable;
                selectedSkillLevel = Host.Actions.VitalClicks[(Decal.Adapter.Wrappers.VitalType)selectedSkill];
                selectedSkillXp = (uint)Host.Actions.VitalTotalXP[(Decal.Adapter.Wrappers.VitalType)selectedSkill];
				break;
			case 1:
				xpFunc = new SpendXpFunc( SpendAttribXp );
				selectedXpTable = attribXpTable;
                selectedSkillLevel = Host.Actions.AttributeClicks[(Decal.Adapter.Wrappers.AttributeType)selectedSkill];
                selectedSkillXp = (uint)Host.Actions.AttributeTotalXP[(Decal.Adapter.Wrappers.AttributeType)selectedSkill];
				break;
			case 2:
                trainLevel = Host.Actions.SkillTrainLevel[(Decal.Adapter.Wrappers.SkillType)selectedSkill];
				// A train level of 1 counts as untrained. The slider range becomes 0 to 1 and
				// xpFunc stays null.
				if ( trainLevel == 1 )
				{
					staticSelected.Text = "Untrained Skill";
					slider.Maximum = 1;
					staticLevel.Text = "";
					staticXp.Text = "";
					return;
				}
				else if ( trainLevel == 2 )
				{
					selectedXpTable = skillTrainXpTable;
				}
				else
				{
					// Any train level other than 1 or 2 uses the specialized table.
					selectedXpTable = skillSpecXpTable;
				}
				System.Diagnostics.Debug.WriteLine(String.Format("Selected Skill {0}, Train Level {1}",staticSelected.Text,trainLevel));
				xpFunc = new SpendXpFunc( SpendSkillXp );
                selectedSkillLevel = Host.Actions.SkillClicks[(Decal.Adapter.Wrappers.SkillType)selectedSkill];
                selectedSkillXp = (uint)Host.Actions.SkillTotalXP[(Decal.Adapter.Wrappers.SkillType)selectedSkill];
				break;
			}

			// Reached when args.Id is not 0 to 2, or when Startup failed to load the table, which
			// leaves it null.
			if ( selectedXpTable == null )
			{
				xpFunc = null;
				return;
			}

			// The last valid index is the highest level, so slider positions always index inside
			// the table.
			slider.Maximum = selectedXpTable.Length - 1;
			slider.SliderPostition = selectedSkillLevel;
			staticLevel.Text = selectedSkillLevel.ToString();
			staticXp.Text = selectedSkillXp.ToString();
		}

        [ControlEvent("btnSpend", "Click")]
		void OnSpend( object sender, ControlEventArgs args )
		{
			if ( xpFunc == null )
			{
				return;
			}

			int newSkillLevel = slider.SliderPostition;
			// Choosing the current level or a lower one spends nothing.
			if ( newSkillLevel <= selectedSkillLevel )
			{
				return;
			}

			// An unsigned subtraction; the level check above keeps the
			// target above the current level, and the unspent check below refuses any result
			// larger than the unassigned XP.
			uint deltaXp = selectedXpTable[newSkillLevel] - selectedSkillXp;
			// For example, with table[10] = 5000 and a current total of 3200, deltaXp is 1800,
			// which is spent only if unspentXp is at least 1800.
			if ( deltaXp > unspentXp )
			{
				return;
			}

			xpFunc( selectedSkill, deltaXp );
			
			// The cached level and XP come from the table rather than from Host.Actions; unspentXp
			// waits for the next ChangeExperience event.
			selectedSkillLevel = newSkillLevel;
			selectedSkillXp = selectedXpTable[newSkillLevel];
			staticLevel.Text = selectedSkillLevel.ToString();
			staticXp.Text = selectedSkillXp.ToString();

			staticLevel2.Text = "0";
			staticXp2.Text = "0";
		}

        [BaseEvent("ChangeExperience", "CharacterFilter" )]
		void OnExperienceChange( object sender, ChangeExperienceEventArgs args )
		{
            // Only events for unassigned XP refresh the stored total.
            if (args.Type == PlayerXPEventType.Unassigned)
			{
				unspentXp = (ulong)Core.CharacterFilter.UnassignedXP;
				staticUnspentXp.Text = unspentXp.ToString();
			}
		}

        [BaseEvent("LoginComplete", "CharacterFilter")]
		void OnLoginComplete(object sender, EventArgs args)
		{
			unspentXp = (ulong)Core.CharacterFilter.UnassignedXP;
			staticUnspentXp.Text = unspentXp.ToString();
		}

		protected override void Startup()
		{
			slider.Minimum = 0;
			slider.Maximum = 1;

			// The result of the as cast is used right away by FillChoice, without a null check.
			fileService = Core.FileService as FileService;
			FillChoice( fileService.VitalTable, 0 );
			FillChoice( fileService.AttributeTable, 1 );
			FillChoice( fileService.SkillTable, 2 );
			// Only the level tables are guarded; after an exception, the tables not yet assigned
			// stay null.
			try
			{
				skillSpecXpTable = FillArray( fileService.LevelTables.SpecializedSkillXP );
				skillTrainXpTable = FillArray( fileService.LevelTables.TrainedSkillXP );
				attribXpTable = FillArray( fileService.LevelTables.AttributeXP );
				vitalXpTable = FillArray( fileService.LevelTables.VitalXP );
			}
			catch( Exception e )
			{
				System.Diagnostics.Debug.WriteLine(e.Message);
				System.Diagnostics.Debug.WriteLine(e.StackTrace);
			}
		}

		protected override void Shutdown()
		{
		}
	}
}
