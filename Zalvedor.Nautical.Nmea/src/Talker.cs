/*
 * Derives a talker id from a message identifier and maps it to readable text. TalkerId takes the
 * leading 'P' of a proprietary identifier, or else the first two characters. Describe turns 'P'
 * into Proprietary and a one-character id into Unknown. It passes any other pair to
 * DescribeTalker, which switches on the first letter and tests the second letter within each case.
 * Pairs without an entry yield Unknown followed by the two letters, so every path returns text.
 */
using System;

namespace Zalvedor.Nautical.Nmea
{
    /// <summary>
    /// Talker id's mostly.
    /// </summary>
    public static class Talker
    {
        /// <summary>
        /// Get the talker id for a parsed message.
        /// </summary>
        public static ReadOnlySpan<char> TalkerId(this NmeaMessage message) => TalkerId(message.Identifier);

        /// <summary>
        /// Get the talker description for a parsed message.
        /// </summary>
        public static string TalkerDescription(this NmeaMessage message) => Describe(message.TalkerId());

        /// <summary>
        /// Get the talker id of the identifier (as a two letter sequence or sequence depending on length).
        /// </summary>
        public static ReadOnlySpan<char> TalkerId(ReadOnlySpan<char> identifier)
        {
            // Identifiers starting with 'P' are proprietary, so that letter alone is the talker:
            // 'PABCD' gives 'P'. An empty identifier makes this index throw.
            if (identifier[0] == 'P')
                return identifier.Slice(0, 1);
            // Otherwise the talker is the first two characters: 'GPGGA' gives 'GP'. An identifier
            // shorter than two characters makes Slice throw.
            return identifier.Slice(0, 2);
        }

        /// <summary>
        /// Describe a talker id.
        /// </summary>
        public static string Describe(ReadOnlySpan<char> talkerId)
        {
            // Proprietary
            if (talkerId[0] == 'P')
                return "Proprietary";
            // Reached only for ids not starting with 'P', so a single character here has no second
            // letter to look up.
            if (talkerId.Length < 2)
                return "Unknown";
            return DescribeTalker(talkerId[0], talkerId[1]);
        }

        /// <summary>
        /// Called only from Describe, which has already handled a leading 'P', so the switch needs
        /// no case for it.
        /// </summary>
        private static string DescribeTalker(char first, char second)
        {
            // Each case compares the second letter in an if-chain and returns on a match. A miss
            // reaches break and falls to the Unknown text at the end, as does any first letter
            // without a case.
            switch (first)
            {
                case 'A':
                    // 'AB' returns the base-station text, while 'AA' matches nothing and ends as
                    // 'Unknown (AA)'.
                    if (second == 'B') return "Independent AIS Base Station";
                    else if (second == 'D') return "Dependent AIS Base Station";
                    else if (second == 'G') return "Autopilot - General";
                    else if (second == 'I') return "Mobile AIS Station";
                    else if (second == 'N') return "AIS Aid to Navigation";
                    else if (second == 'P') return "Autopilot - Magnetic";
                    else if (second == 'R') return "AIS Receiving Station";
                    else if (second == 'T') return "AIS Transmitting Station";
                    else if (second == 'X') return "AIS Simplex Repeater";
                    break;
                // BeiDou appears both here as 'BD' and under 'G' as 'GB', so both ids give the
                // same text.
                case 'B':
                    if (second == 'D') return "BeiDou (China)";
                    else if (second == 'I') return "Bilge System";
                    else if (second == 'N') return "Bridge navigational watch alarm system";
                    break;
                // Comparisons are case-sensitive: 'CA' gives Central Alarm, but 'Ca' reaches the
                // Unknown text.
                case 'C':
                    if (second == 'A') return "Central Alarm";
                    else if (second == 'C') return "Computer - Programmed Calculator (obsolete)";
                    else if (second == 'D') return "Communications - Digital Selective Calling (DSC)";
                    else if (second == 'M') return "Computer - Memory Data (obsolete)";
                    else if (second == 'R') return "Data Receiver";
                    else if (second == 'S') return "Communications - Satellite";
                    else if (second == 'T') return "Communications - Radio-Telephone (MF/HF)";
                    else if (second == 'V') return "Communications - Radio-Telephone (VHF)";
                    else if (second == 'X') return "Communications - Scanning Receiver";
                    break;
                // 'DM' shares its text with 'VM' further down, so the description alone cannot
                // tell those two ids apart.
                case 'D':
                    if (second == 'E') return "DECCA Navigation (obsolete)";
                    else if (second == 'F') return "Direction Finder";
                    else if (second == 'M') return "Velocity Sensor, Speed Log, Water, Magnetic";
                    else if (second == 'P') return "Dynamic Position";
                    else if (second == 'U') return "Duplex repeater station";
                    break;
                // 'EC' returns the ECDIS text; 'EA' has no entry and yields 'Unknown (EA)'.
                case 'E':
                    if (second == 'C') return "Electronic Chart Display & Information System (ECDIS)";
                    else if (second == 'P') return "Emergency Position Indicating Beacon (EPIRB)";
                    else if (second == 'R') return "Engine Room Monitoring Systems";
                    break;
                // 'FD' and 'FS' are the only pairs known under 'F'.
                case 'F':
                    if (second == 'D') return "Fire Door";
                    else if (second == 'S') return "Fire Sprinkler";
                    break;
                // Satellite-system talkers. 'GQ' returns the same QZSS text as 'QZ' below, and
                // 'GP' is what TalkerId returns for 'GPGGA'.
                case 'G':
                    if (second == 'A') return "Galileo Positioning System";
                    else if (second == 'B') return "BeiDou (China)";
                    else if (second == 'I') return "NavIC, IRNSS (India)";
                    else if (second == 'L') return "GLONASS, according to IEIC 61162-1";
                    else if (second == 'N') return "Combination of multiple satellite systems (NMEA 1083)";
                    else if (second == 'P') return "Global Positioning System receiver";
                    else if (second == 'Q') return "QZSS regional GPS augmentation system (Japan)";
                    break;
                // Heading sources and hull systems; 'HC' names a magnetic compass, while 'HX' has
                // no entry and is unknown.
                case 'H':
                    if (second == 'C') return "Heading - Magnetic Compass";
                    else if (second == 'D') return "Hull Door";
                    else if (second == 'E') return "Heading - North Seeking Gyro";
                    else if (second == 'F') return "Heading - Fluxgate";
                    else if (second == 'N') return "Heading - Non North Seeking Gyro";
                    else if (second == 'S') return "Hull Stress";
                    break;
                // 'II' and 'IN' are the only pairs under 'I'.
                case 'I':
                    if (second == 'I') return "Integrated Instrumentation";
                    else if (second == 'N') return "Integrated Navigation";
                    break;
                // Eight machinery and monitoring ids, 'JA' through 'JH', tested in alphabetical
                // order.
                case 'J':
                    if (second == 'A') return "Alarm and Monitoring";
                    else if (second == 'B') return "Water Monitoring";
                    else if (second == 'C') return "Power Management";
                    else if (second == 'D') return "Propulsion Control";
                    else if (second == 'E') return "Engine Control";
                    else if (second == 'F') return "Propulsion Boiler";
                    else if (second == 'G') return "Aux Boiler";
                    else if (second == 'H') return "Engine Governor";
                    break;
                // Both Loran entries carry 'obsolete' in their text but still resolve like any
                // other pair.
                case 'L':
                    if (second == 'A') return "Loran A (obsolete)";
                    else if (second == 'C') return "Loran C (obsolete)";
                    break;
                // 'MP' and 'MX' are the only pairs under 'M'.
                case 'M':
                    if (second == 'P') return "Microwave Positioning System (obsolete)";
                    else if (second == 'X') return "Multiplexer";
                    break;
                // Single entry, 'NL'; every other 'N' pair is unknown.
                case 'N':
                    if (second == 'L') return "Navigation light controller";
                    break;
                // Both 'O' entries carry 'obsolete' in their text.
                case 'O':
                    if (second == 'M') return "OMEGA Navigation System (obsolete)";
                    else if (second == 'S') return "Distress Alarm System (obsolete)";
                    break;
                // Gives the same text as 'GQ', so the two ids describe alike.
                case 'Q':
                    if (second == 'Z') return "QZSS regional GPS augmentation system (Japan)";
                    break;
                // Radar, record book, propulsion machinery and rudder indicator, under 'RA', 'RB',
                // 'RC' and 'RI'.
                case 'R':
                    if (second == 'A') return "RADAR and/or ARPA";
                    else if (second == 'B') return "Record Book";
                    else if (second == 'C') return "Propulsion Machinery";
                    else if (second == 'I') return "Rudder Angle Indicator";
                    break;
                // Five pairs under 'S', from 'SA' to 'SS'; 'SB' falls through to Unknown.
                case 'S':
                    if (second == 'A') return "Physical Shore AUS Station";
                    else if (second == 'D') return "Depth Sounder";
                    else if (second == 'G') return "Steering Gear";
                    else if (second == 'N') return "Electronic Positioning System, other/general";
                    else if (second == 'S') return "Scanning Sounder";
                    break;
                // 'TC', 'TI' and 'TR' are the only pairs known under 'T'.
                case 'T':
                    if (second == 'C') return "Track Control";
                    else if (second == 'I') return "Turn Rate Indicator";
                    else if (second == 'R') return "TRANSIT Navigation System";
                    break;
                // The return below does not test the second character, so 'U0' and 'UZ' both give
                // User Configured.
                case 'U':
                    return "User Configured";
                // Velocity sensors, VDES links and recorders; 'VM' repeats the text of 'DM'.
                case 'V':
                    if (second == 'A') return "Microprocessor controller";
                    else if (second == 'D') return "VHF Data Exchange System (VDES), ASM";
                    else if (second == 'L') return "Velocity Sensor, Doppler, other/general";
                    else if (second == 'M') return "Velocity Sensor, Speed Log, Water, Magnetic";
                    else if (second == 'R') return "Voyage Data recorder";
                    else if (second == 'S') return "VHF Data Exchange System (VDES), Satellite";
                    else if (second == 'T') return "VHF Data Exchange System (VDES), Terrestrial";
                    else if (second == 'W') return "Velocity Sensor, Speed Log, Water, Mechanical";
                    break;
                // 'WD', 'WI' and 'WL' are the only pairs under 'W'.
                case 'W':
                    if (second == 'D') return "Watertight Door";
                    else if (second == 'I') return "Weather Instruments";
                    else if (second == 'L') return "Water Level";
                    break;
                // Transducer ids; every one except 'YX' has 'obsolete' in its text.
                case 'Y':
                    if (second == 'C') return "Transducer - Temperature (obsolete)";
                    else if (second == 'D') return "Transducer - Displacement, Angular or Linear (obsolete)";
                    else if (second == 'F') return "Transducer - Frequency (obsolete)";
                    else if (second == 'L') return "Transducer - Level (obsolete)";
                    else if (second == 'P') return "Transducer - Pressure (obsolete)";
                    else if (second == 'R') return "Transducer - Flow Rate (obsolete)";
                    else if (second == 'T') return "Transducer - Tachometer (obsolete)";
                    else if (second == 'V') return "Transducer - Volume (obsolete)";
                    else if (second == 'X') return "Transducer";
                    break;
                // Timekeepers, from 'ZA' (atomic clock) to 'ZV' (radio update).
                case 'Z':
                    if (second == 'A') return "Timekeeper - Atomic Clock";
                    else if (second == 'C') return "Timekeeper - Chronometer";
                    else if (second == 'Q') return "Timekeeper - Quartz";
                    else if (second == 'V') return "Timekeeper - Radio Update, WWV or WWVH";
                    break;
            }

            // Reached by every unmatched pair, including first letters without a case such as 'K'
            // or 'X': 'XY' gives 'Unknown (XY)'.
            return $"Unknown ({first}{second})";
        }
    }
}
