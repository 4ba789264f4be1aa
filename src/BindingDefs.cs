namespace BrisaVio
{
    // Presentation data for every mod binding: id, title, flavour, text, weight and icon.
    internal static class BindingDefs
    {
        /// <summary>
        /// Ids must be unique. BindingState.Init maps id to title with the indexer, so a later
        /// duplicate overwrites the title. Titles are matched case-insensitively against the
        /// picker's selected trinkets. Effects also check ids that are not listed here, such as
        /// evrovia_backflip, evrovia_bad_supply and evrovia_balanced_diet. Both picker queries
        /// only walk or map this array, so those ids can become active only through
        /// BindingState.SetIds.
        /// </summary>
        public static readonly BindingDef[] All = new[]
        {
            new BindingDef("evrovia_old_bones", "Old Bones", "You cannot move that fast than before.", "",
                "- reduces your walking/running speed when grounded by -25%\n"
                + "- reduces your jump height by -15%\n"
                + "+ increases your climbing speed by 10%",
                1.5f, "Binding_Icon_Old_Bones.png"),

            new BindingDef("evrovia_one_hand", "One Hand", "You have only one hand now.",
                "Now I see which hand you always use for gooning.",
                "- Having only one hand now.\n"
                + "+ Increases stamina by 30%\n"
                + "+ Increases climbing speed by 20%",
                3f, "Binding_Icon_Onehand.png"),

            new BindingDef("evrovia_timeflies", "Timeflies", "Timespeed go faster by 20%.",
                "The timepiece must be broken.",
                "- Timespeed go faster by 20%",
                3f, "Binding_Icon_Timeflies.png"),

            new BindingDef("evrovia_take_a_slice", "Take A Slice", "You cannot choose sharing food with who.",
                "IT SMELLS TOO.",
                "- Reduces all abilities and buffs by -10%\n"
                + "- Increases all Mass forms when consume a food item by 1%",
                1.75f, "Binding_Icon_Take_A_Slice.png"),

            new BindingDef("evrovia_darkness", "Darkness",
                "Electricity in Superstructure went off.", "Hope you do not fear the dark.",
                "- Removes lights from electric devices\n"
                + "+ Get a flashlight",
                1.4f, "Binding_Icon_Darkness.png"),

            new BindingDef("evrovia_pacifism", "Pacifism", "No weapons and tools.", "",
                "No weapons and tools.",
                1.25f, "Binding_Icon_Pacifism.png"),

            new BindingDef("evrovia_fragile", "Fragile", "-60% player health.", "Watch your steps.",
                "- Reduces player health by -60%\n"
                + "- Treat the Grubs well",
                2.5f, "Binding_Icon_Fragile.png"),

            new BindingDef("evrovia_gold_rush", "Gold Rush", "No valuable roaches.",
                "Having a million expects you.",
                "No valuable roaches.",
                1.1f, "Binding_Icon_Gold_Rush.png"),

            new BindingDef("evrovia_echo", "Echo", "All denizens are invisible.", "Watch your steps.",
                "- All denizens are invisible\n"
                + "+ sounds from denizens are louder\n"
                + "+ Get a scanner",
                4f, "Binding_Icon_Echo.png"),

            new BindingDef("evrovia_delusions", "Delusions", "You lost the ability to recognize things.",
                "FOR A RHOST CHICKEN.",
                "cannot recognize items.",
                1.75f, "Binding_Icon_Delusions.png"),

            new BindingDef("evrovia_light_from_the_violet", "Light From The Violet",
                "Close your eyes when the lights on.", "You can cover your eyes. But always useless.",
                "Close your eyes when the lights on.\n"
                + "- Light from above will burn your eyes\n"
                + "- Reduces your walking/running speed by -70% when look up",
                2.5f, "Binding_Icon_Light_From_The_Violet.png")
        };
    }
}
