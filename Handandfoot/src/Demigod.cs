/*
 * Holds plain settable values for the signed-in player's identity and two mode flags, with no
 * logic of its own. Strings start empty, UserId starts as Guid.Empty, and both flags start false
 * until something assigns them.
 */
using System;
using System.Text.Json;
using System.Text.Json.Nodes;
using Core;
using Domain;

namespace Hand_and_foot
{
    //===========================================================================
    // Implementation of IDemiGod.
    //   Holds the signed-in player's identity and mode flags.
    //===========================================================================

    public class DemiGod : IDemiGod
    {
        public string EMail { get; set; } = string.Empty;
        public string DisplayName { get; set; } = string.Empty;
        public Guid UserId { get; set; } = Guid.Empty;


        public bool UseV2 { get; set; } = false;

        public bool DiagnosticMode { get; set; } = false;
    }
}
