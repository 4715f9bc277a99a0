/*
 * Exposes eight per-species breeding overrides from BepInEx configuration, each stored as a single
 * text entry in the Breeding.Advanced section and looked up by species name. The constructor binds
 * every entry once, and the TryGet methods later read an entry's current text, pass it to
 * OverrideParser to build a species-to-value map, and look up one species in that map. Floats are
 * used for ranges, intervals, durations and chances; ints for population limits and love points;
 * and a bool for the enable switch. The constructor must run with a real ConfigFile before any
 * lookup, since every lookup reads an entry that only it assigns.
 */
using System;
using BepInEx.Configuration;

namespace TameCraft.Configuration
{
    /// <summary>
    /// Holds the bound entries and offers one typed lookup per entry. It keeps no parsed copies
    /// between calls, so each lookup sees whatever text the entry holds at that moment.
    /// </summary>
    public class BreedingAdvancedConfig
    {
        /// <summary>
        /// Shared by all eight Bind calls, so every key lands under one heading in the config file.
        /// Renaming it moves the keys to a new section, and values users already saved under the
        /// old heading would no longer be read.
        /// </summary>
        private const string Section = "Breeding.Advanced";

        // Дистанции поиска партнера по видам (Per-Creature Overrides for Partner Check Range)
        public ConfigEntry<string> PartnerCheckRangeOverrides { get; }

        // Радиусы проверки загона по видам (Per-Creature Overrides for Enclosure Check Range)
        public ConfigEntry<string> EnclosureCheckRangeOverrides { get; }

        // Лимиты поголовья в радиусе загона по видам (Per-Creature Overrides for Creature Limit)
        public ConfigEntry<string> CreatureLimitOverrides { get; }

        // Включает или выключает механики размножения для каждого вида отдельно (Per-Creature Overrides for Breed Supported)
        public ConfigEntry<string> BreedingEnabledOverrides { get; }

        // Настраивает интервал проверок размножения для каждого вида отдельно (Per-Creature Overrides for Breeding Check Speed)
        public ConfigEntry<string> UpdateIntervalOverrides { get; }

        // Регулирует длительность беременности для каждого вида отдельно (Per-Creature Overrides for Pregnancy Speed)
        public ConfigEntry<string> PregnancyDurationOverrides { get; }

        // Изменяет индивидуальную вероятность зачатия (Per-Creature Overrides for Pregnancy Chance)
        public ConfigEntry<string> PregnancyChanceOverrides { get; }

        // Количество очков любви, необходимое для беременности, по видам (Per-Creature Overrides for Required Love Points)
        public ConfigEntry<string> RequiredLovePointsOverrides { get; }

        /// <summary>
        /// Binds every override entry against the given file; with BepInEx, a key already present
        /// in the file keeps its saved text, and the empty-string default applies only when the key
        /// is new.
        /// </summary>
        public BreedingAdvancedConfig(ConfigFile config)
        {
            // Rejects a missing file before any Bind call, so the object is never left with some
            // entries assigned and others null.
            if (config == null) { throw new ArgumentNullException("config"); }

            // The description text is shown to users in the config file; the promise that this
            // beats PartnerCheckRangeMultiplier is kept by whatever code calls the lookup, not
            // here.
            this.PartnerCheckRangeOverrides = config.Bind<string>(Section, "PartnerCheckRangeOverrides", string.Empty,
                "Per-creature mating partner search radius overrides in meters (e.g. 'Boar:6,Wolf:6,Lox:10,Asksvin:6').\n" +
                "Configures the maximum distance checked for a partner (native Procreation.m_partnerCheckRange; Vanilla: Boar/Wolf 3m, Hen/Asksvin 4m, Lox 8m).\n" +
                "Supported canonical creature keys: Boar, Wolf, Lox, Asksvin, Hen (use 'Hen', not 'Chicken').\n" +
                "Compatible modded creatures with Procreation are supported using their exact registered prefab name.\n" +
                "Format: 'CreatureA:Distance,CreatureB:Distance'. Overrides global PartnerCheckRangeMultiplier when set.");

            // Paired with CreatureLimitOverrides below: the limit is counted inside this radius,
            // so raising one without the other changes how crowded an enclosure may get.
            this.EnclosureCheckRangeOverrides = config.Bind<string>(Section, "EnclosureCheckRangeOverrides", string.Empty,
                "Per-creature enclosure check radius overrides in meters (e.g. 'Boar:15,Lox:25,Wolf:15,Asksvin:15').\n" +
                "Configures the radius checked for local population density (native Procreation.m_totalCheckRange; Vanilla: Boar/Wolf/Hen/Asksvin 10m, Lox 20m).\n" +
                "Supported canonical creature keys: Boar, Wolf, Lox, Asksvin, Hen (use 'Hen', not 'Chicken').\n" +
                "Compatible modded creatures with Procreation are supported using their exact registered prefab name.\n" +
                "Format: 'CreatureA:Distance,CreatureB:Distance'. Overrides global EnclosureCheckRangeMultiplier when set.");

            // Stored as text like the others, but read back through ParseIntMap, so the counts are
            // whole numbers.
            this.CreatureLimitOverrides = config.Bind<string>(Section, "CreatureLimitOverrides", string.Empty,
                "Per-creature maximum population limit within the enclosure radius (e.g. 'Boar:20,Lox:6,Wolf:20,Asksvin:8').\n" +
                "If the number of creatures of this species within the enclosure radius reaches this limit, breeding pauses.\n" +
                "Supported canonical creature keys: Boar, Wolf, Lox, Asksvin, Hen (use 'Hen', not 'Chicken').\n" +
                "Compatible modded creatures with Procreation are supported using their exact registered prefab name.\n" +
                "Format: 'CreatureA:Count,CreatureB:Count'. Overrides global CreatureLimitMultiplier when set.");

            // Read back through ParseBoolMap; the description asks for the literal words true or
            // false after each colon.
            this.BreedingEnabledOverrides = config.Bind<string>(Section, "BreedingEnabledOverrides", string.Empty,
                "Per-creature breeding enabled overrides (e.g. 'Hen:false,Boar:true').\n" +
                "Set to false to disable TameCraft breeding modifications for a specific creature and leave it 100% vanilla.\n" +
                "Supported canonical creature keys: Boar, Wolf, Lox, Asksvin, Hen (use 'Hen', not 'Chicken').\n" +
                "Compatible modded creatures with Procreation are supported using their exact registered prefab name.\n" +
                "Format: 'CreatureA:false,CreatureB:true'.");

            // Seconds between checks; read through ParseFloatMap, so fractional values such as 7.5
            // fit the type.
            this.UpdateIntervalOverrides = config.Bind<string>(Section, "UpdateIntervalOverrides", string.Empty,
                "Per-creature breeding evaluation frequency in seconds (e.g. 'Boar:15,Wolf:15,Lox:15').\n" +
                "Configures seconds between partner and condition checks (native Procreation.m_updateInterval; Vanilla: 30s).\n" +
                "Supported canonical creature keys: Boar, Wolf, Lox, Asksvin, Hen (use 'Hen', not 'Chicken').\n" +
                "Compatible modded creatures with Procreation are supported using their exact registered prefab name.\n" +
                "Format: 'CreatureA:Seconds,CreatureB:Seconds'. Overrides global BreedingCheckSpeedMultiplier when set.");

            // The description lists only live-bearing species as keys, since egg-layers keep a
            // zero duration; no species filtering happens in this class.
            this.PregnancyDurationOverrides = config.Bind<string>(Section, "PregnancyDurationOverrides", string.Empty,
                "Per-creature gestation duration overrides in seconds from conception to birth (e.g. 'Boar:30,Wolf:30,Lox:60').\n" +
                "Configures gestation duration (native Procreation.m_pregnancyDuration; Vanilla: Boar 60s, Wolf 60s, Lox 120s).\n" +
                "Applies to mammalian live-gestation species with native Procreation. Preserved at 0 for egg-layers (Hen, Asksvin).\n" +
                "Supported canonical creature keys: Boar, Wolf, Lox (and compatible modded live-breeders).\n" +
                "Compatible modded creatures are supported using their exact registered prefab name.\n" +
                "Format: 'CreatureA:Seconds,CreatureB:Seconds'. Overrides global PregnancySpeedMultiplier when set.");

            // The description bounds the value to 0.0 through 1.0, but the lookup below returns
            // the parsed float as is, with no clamping in this class.
            this.PregnancyChanceOverrides = config.Bind<string>(Section, "PregnancyChanceOverrides", string.Empty,
                "Per-creature conception probability overrides [0.0 to 1.0] when mating conditions are satisfied (e.g. 'Boar:0.8,Wolf:0.8,Lox:0.5').\n" +
                "Configures the probability of progressing towards pregnancy each check (native Procreation.m_pregnancyChance).\n" +
                "Supported canonical creature keys: Boar, Wolf, Lox, Asksvin, Hen (use 'Hen', not 'Chicken').\n" +
                "Compatible modded creatures with Procreation are supported using their exact registered prefab name.\n" +
                "Format: 'CreatureA:Chance,CreatureB:Chance'. Overrides global PregnancyChance when set.");

            // Love points are whole counts, so this entry is read back through ParseIntMap.
            this.RequiredLovePointsOverrides = config.Bind<string>(Section, "RequiredLovePointsOverrides", string.Empty,
                "Per-creature required love points overrides (e.g. 'Boar:2,Wolf:2,Lox:3').\n" +
                "Configures successful love-point interactions required to trigger pregnancy (native Procreation.m_requiredLovePoints; Vanilla: Boar/Wolf/Hen/Asksvin 3, Lox 4).\n" +
                "Supported canonical creature keys: Boar, Wolf, Lox, Asksvin, Hen (use 'Hen', not 'Chicken').\n" +
                "Compatible modded creatures with Procreation are supported using their exact registered prefab name.\n" +
                "Format: 'CreatureA:Points,CreatureB:Points'. Overrides global RequiredLovePoints when set.");
        }

        /// <summary>
        /// Returns true and sets value only when the current text yields an entry for species;
        /// otherwise it returns false and value is 0. Callers should test the result rather than
        /// the value, since 0 can be a real override.
        /// </summary>
        public bool TryGetPartnerCheckRangeOverride(string species, out float value)
        {
            // Reads Value at call time and parses it again on every call, so edits to the entry
            // take effect on the next lookup.
            var map = OverrideParser.ParseFloatMap(this.PartnerCheckRangeOverrides.Value);
            return map.TryGetValue(species, out value);
        }

        /// <summary>
        /// Same pattern as the partner lookup, over the enclosure radius text.
        /// </summary>
        public bool TryGetEnclosureCheckRangeOverride(string species, out float value)
        {
            var map = OverrideParser.ParseFloatMap(this.EnclosureCheckRangeOverrides.Value);
            return map.TryGetValue(species, out value);
        }

        /// <summary>
        /// Integer lookup; a species without an entry returns false with value 0.
        /// </summary>
        public bool TryGetCreatureLimitOverride(string species, out int value)
        {
            var map = OverrideParser.ParseIntMap(this.CreatureLimitOverrides.Value);
            return map.TryGetValue(species, out value);
        }

        /// <summary>
        /// A false result means no override is set for the species, which differs from a value of
        /// false, where the description asks breeding changes to be skipped for that species.
        /// </summary>
        public bool TryGetBreedingEnabledOverride(string species, out bool value)
        {
            var map = OverrideParser.ParseBoolMap(this.BreedingEnabledOverrides.Value);
            return map.TryGetValue(species, out value);
        }

        /// <summary>
        /// Float lookup over the interval text, parsed again on each call.
        /// </summary>
        public bool TryGetUpdateIntervalOverride(string species, out float value)
        {
            var map = OverrideParser.ParseFloatMap(this.UpdateIntervalOverrides.Value);
            return map.TryGetValue(species, out value);
        }

        /// <summary>
        /// Returns whatever duration the text gives, including for egg-layers if someone lists
        /// them; any zero-duration rule is outside this class.
        /// </summary>
        public bool TryGetPregnancyDurationOverride(string species, out float value)
        {
            var map = OverrideParser.ParseFloatMap(this.PregnancyDurationOverrides.Value);
            return map.TryGetValue(species, out value);
        }

        /// <summary>
        /// Float lookup over the chance text; as an example, with the description's sample text
        /// 'Boar:0.8,Wolf:0.8,Lox:0.5', a call for Boar is meant to yield 0.8.
        /// </summary>
        public bool TryGetPregnancyChanceOverride(string species, out float value)
        {
            var map = OverrideParser.ParseFloatMap(this.PregnancyChanceOverrides.Value);
            return map.TryGetValue(species, out value);
        }

        /// <summary>
        /// Integer lookup over the love-point text; a species without an entry returns false with
        /// value 0.
        /// </summary>
        public bool TryGetRequiredLovePointsOverride(string species, out int value)
        {
            var map = OverrideParser.ParseIntMap(this.RequiredLovePointsOverrides.Value);
            return map.TryGetValue(species, out value);
        }
    }
}
