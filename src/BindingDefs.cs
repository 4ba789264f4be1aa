namespace BrisaVio
{
    // Presentation data for every mod binding: id, title, flavour, text, weight and icon.
    internal static class BindingDefs
    {
        /// <summary>
        /// Ids must be unique. BindingState.Init maps id to title with the indexer, so a later
        /// duplicate overwrites the title. Titles are matched case-insensitively against the
        /// picker's selected trinkets. Both picker queries only walk or map this array, so an id
        /// missing here can become active only through BindingState.SetIds.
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
                2.5f, "Binding_Icon_Light_From_The_Violet.png"),

            new BindingDef("evrovia_backflip", "Backflip", "", "", "", 1f, "Binding_Icon_Backflip.png"),

            new BindingDef("evrovia_bad_supply", "Bad Supply", "", "", "", 1f, "Binding_Icon_Bad_Supply.png"),

            new BindingDef("evrovia_balanced_diet", "Balanced Diet", "", "", "", 1f, "Binding_Icon_Balanced_Diet.png"),

            new BindingDef("evrovia_candle_queen", "Candle Queen", "", "", "", 1f, "Binding_Icon_Candle_Queen.png"),

            new BindingDef("evrovia_close_behind", "Close Behind", "", "", "", 1f, "Binding_Icon_Close_Behind.png"),

            new BindingDef("evrovia_euclid_space", "Euclid Space", "", "", "", 1f, "Binding_Icon_Euclid_Space.png"),

            new BindingDef("evrovia_face_to_face", "Face To Face", "", "", "", 1f, "Binding_Icon_Face_To_Face.png"),

            new BindingDef("evrovia_frostbite", "Frostbite", "", "", "", 1f, "Binding_Icon_Frostbite.png"),

            new BindingDef("evrovia_have_rest", "Have Rest", "", "", "", 1f, "Binding_Icon_Have_Rest.png"),

            new BindingDef("evrovia_holly", "Holly", "", "", "", 1f, "Binding_Icon_Holly.png"),

            new BindingDef("evrovia_hostility_from_periphery", "Hostility From Periphery", "", "", "", 1f, "Binding_Icon_Hostility_From_Periphery.png"),

            new BindingDef("evrovia_infected", "Infected", "", "", "", 1f, "Binding_Icon_Infected.png"),

            new BindingDef("evrovia_jackpot", "Jackpot", "", "", "", 1f, "Binding_Icon_Jackpot.png"),

            new BindingDef("evrovia_mutated_genes", "Mutated Genes", "", "", "", 1f, "Binding_Icon_Mutated_Genes.png"),

            new BindingDef("evrovia_myopia", "Myopia", "", "", "", 1f, "Binding_Icon_Myopia.png"),

            new BindingDef("evrovia_nerotmesis", "Nerotmesis", "", "", "", 1f, "Binding_Icon_Nerotmesis.png"),

            new BindingDef("evrovia_run_away", "Run Away", "", "", "", 1f, "Binding_Icon_Run_Away.png"),

            new BindingDef("evrovia_spooky_time", "Spooky Time", "", "", "", 1f, "Binding_Icon_Spooky_Time.png"),

            new BindingDef("evrovia_take_five", "Take Five", "", "", "", 1f, "Binding_Icon_Take_Five.png"),

            new BindingDef("evrovia_the_day_we_died", "The Day We Died", "", "", "", 1f, "Binding_Icon_The_Day_We_Died.png"),

            new BindingDef("evrovia_trinity", "Trinity", "", "", "", 1f, "Binding_Icon_Trinity.png"),

            new BindingDef("evrovia_unstable", "Unstable", "", "", "", 1f, "Binding_Icon_Unstable.png"),

            new BindingDef("evrovia_wheel_of_fortunate", "Wheel Of Fortunate", "", "", "", 1f, "Binding_Icon_Wheel_Of_Fortunate.png")
        };
    }
}
