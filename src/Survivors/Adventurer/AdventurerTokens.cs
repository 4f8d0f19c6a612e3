/*
 * Registers the Adventurer's display text. Each Language.Add call takes a key, an English string
 * and a Portuguese string. The strings are built from fixed wording, style tags and numbers read
 * from AdventurerStaticValues. Init only forwards to AddAdventurerTokens. That method first
 * prepares a shared key prefix, a newline string and the claws total, then makes one Add call per
 * key. The private helpers Pct, EnergyEn and EnergyPt turn raw values into their printed forms.
 * Every string is fully built before it is passed on, so the text shows the values that the
 * constants hold at the moment registration runs.
 */
using OldSchoolRain.Modules;

namespace OldSchoolRain.Survivors.Adventurer
{
    /// <summary>
    /// Keeps no state of its own. Each run of AddAdventurerTokens rebuilds every string from the
    /// current AdventurerStaticValues members, so running it twice builds the same text twice.
    /// </summary>
    public static class AdventurerTokens
    {
        /// <summary>
        /// Only forwards to AddAdventurerTokens. Both methods are public, so calling either one
        /// runs the same registration. Because the text reads AdventurerStaticValues, it must run
        /// after any of those values that are set at run time already hold their final numbers.
        /// </summary>
        public static void Init()
        {
            // This is the whole of Init's work: one pass that adds every Adventurer key.
            AddAdventurerTokens();
        }

        /// <summary>
        /// Turns a fraction into a whole percent string. For example, 0.35 becomes 35.0 and then
        /// "35%", and 1.6 becomes "160%". Math.Round on a double uses round-half-to-even by
        /// default, so 0.125 gives 12.5, which rounds to "12%", while 0.135 gives 13.5, which
        /// rounds to "14%". The value is implicitly converted to double only after the float multiply, so any
        /// float error in value * 100f is what gets rounded.
        /// </summary>
        private static string Pct(float value) { return $"{System.Math.Round(value * 100f)}%"; }

        /// <summary>
        /// Builds the cost sentence that ends each English special attack text. The value uses
        /// default float formatting, not Pct, so it must already be in percent points: 50 gives "
        /// Costs 50% special energy." while 0.5 would print "0.5%". The leading space lets callers
        /// append it straight after a closing period. Interpolation formats with the current
        /// culture, so a non-whole value may print with a comma as the decimal mark.
        /// </summary>
        private static string EnergyEn(float energy)
        {
            return $" Costs <style=cIsUtility>{energy}% special energy</style>.";
        }

        /// <summary>
        /// Portuguese twin of EnergyEn with the same formatting rules. Every special attack pairs
        /// the two helpers with the same energy constant, so a wording change in one sentence
        /// should be matched in the other.
        /// </summary>
        private static string EnergyPt(float energy)
        {
            return $" Custa <style=cIsUtility>{energy}% de energia</style>.";
        }

        public static void AddAdventurerTokens()
        {
            // Every key below is built as this prefix plus a suffix, for example
            // "GARMEVIO_ADVENTURER_NAME". Token references elsewhere must use the exact same
            // strings.
            string prefix = "GARMEVIO_ADVENTURER_";

            // Environment.NewLine is "\r\n" on Windows and "\n" elsewhere, so the breaks built
            // into the lore and the description differ by platform. Two in a row leave an empty
            // line between paragraphs or log entries.
            string nl = System.Environment.NewLine;

            // The four hit fractions are added before Pct, so rounding happens once on the total
            // rather than per hit. For example, hits of 1.0, 0.75, 0.5 and 0.25 add to 2.5 and
            // print "250%". Only indices 0 through 3 are read: the collection needs at least four
            // entries, and any past the fourth are not counted. The result is computed once and
            // shared by both language strings.
            string clawsTotalPct = Pct(AdventurerStaticValues.meleeSpecialHits[0] + AdventurerStaticValues.meleeSpecialHits[1] + AdventurerStaticValues.meleeSpecialHits[2] + AdventurerStaticValues.meleeSpecialHits[3]);

            // Argument order is key, then English, then Portuguese. Swapping the last two would
            // put each language's text in the other's slot.
            Language.Add(prefix + "NAME", "Adventurer", "Aventureiro");
            // Name and subtitle are plain literals with no values in them, so changing a tuning
            // constant never alters them.
            Language.Add(prefix + "SUBTITLE", "Jack of All Styles", "Mestre de Todos os Estilos");
            // Each language's lore is one long concatenation. Only the heading sits inside the
            // cMono style tag, which closes before the first newline pair. Every day entry is a
            // heading, one break, the body, then a double break. The last entry ends with no
            // trailing break.
            Language.Add(prefix + "LORE", "<style=cMono>" +
                "ADVENTURER'S LOG - RECOVERED FROM A WATERLOGGED SATCHEL</style>" + nl + nl +
                "Day 1." + nl +
                "Teleported home from Varrock, same as always. Except I did not land in Lumbridge. The sky is the wrong colour and the grass bites back." + nl + nl +
                "Day 2." + nl +
                "No bank. No Grand Exchange. No general store. I checked every pocket twice: one Dragon Scimitar, one Magic Shortbow, one Kodai Wand, a handful of runes and a prayer book I never finished reading. It will have to be enough." + nl + nl +
                "Day 4." + nl +
                "The creatures here do not drop bones. They drop strange trinkets that hum when I hold them. One of them made my boots faster. I could get used to this." + nl + nl +
                "Day 7." + nl +
                "Learned something today. The big stone ones shrug off arrows but crack under a blade. The floating ones laugh at my sword but burn just fine. The triangle holds, even here." + nl + nl +
                "Day 12." + nl +
                "Something is watching from the moon. I tried to log out. It did not work." + nl + nl +
                "Day 13." + nl +
                "Fine. If I cannot leave, I will train. Every fight is experience, and every level counts.",
                "<style=cMono>" +
                "DIARIO DO AVENTUREIRO - ACHADO NUMA BOLSA ENCHARCADA</style>" + nl + nl +
                "Dia 1." + nl +
                "Teleportei de Varrock para casa, como sempre. So que nao cai em Lumbridge. O ceu tem a cor errada e a grama morde de volta." + nl + nl +
                "Dia 2." + nl +
                "Sem banco. Sem Grand Exchange. Sem loja de utilidades. Conferi cada bolso duas vezes: uma Dragon Scimitar, um Magic Shortbow, uma Kodai Wand, um punhado de runas e um livro de oracoes que nunca terminei de ler. Vai ter que bastar." + nl + nl +
                "Dia 4." + nl +
                "As criaturas daqui nao deixam ossos. Deixam objetos estranhos que vibram na minha mao. Um deles deixou minhas botas mais rapidas. Da para se acostumar." + nl + nl +
                "Dia 7." + nl +
                "Aprendi uma coisa hoje. Os grandes de pedra nem ligam para flechas, mas racham com a lamina. Os que flutuam riem da minha espada, mas queimam muito bem. O triangulo vale ate aqui." + nl + nl +
                "Dia 12." + nl +
                "Tem alguma coisa olhando da lua. Tentei deslogar. Nao funcionou." + nl + nl +
                "Dia 13." + nl +
                "Tudo bem. Se nao posso sair, vou treinar. Cada luta e experiencia, e cada nivel conta.");
            // Both outro strings are single literals in each language, with no tags and no values.
            Language.Add(prefix + "OUTRO_FLAVOR", "..and so he left, one level closer to 99.",
                "..e assim ele partiu, um nivel mais perto do 99.");
            // Stored under its own suffix next to OUTRO_FLAVOR. Each outro line is a separate key,
            // so changing one leaves the other untouched.
            Language.Add(prefix + "OUTRO_FAILURE", "..and so he vanished, his items lost forever.",
                "..e assim ele sumiu, com os itens perdidos para sempre.");

            // The skin name is the same text in both languages, so the Portuguese slot repeats the
            // English one.
            Language.Add(prefix + "ONE_DEFENCE_SKIN_NAME", "1 Defence", "1 Defence");

            // The color tag opens after the first sentence, so the opening line keeps the default
            // color while the four "< ! >" bullets take #CCD3E0. The tag closes before the final
            // newline, leaving a trailing break after the last bullet in both languages. This text
            // reads no constant.
            Language.Add(prefix + "DESCRIPTION", "The Adventurer switches between three combat styles to handle any threat." +
                "<color=#CCD3E0>" + nl + nl +
                "< ! > Melee is tanky and hits hard up close." + nl + nl +
                "< ! > Ranged is fast and safe from a distance." + nl + nl +
                "< ! > Magic freezes groups and recharges skills faster." + nl + nl +
                "< ! > Special Attack and Prayer follow your current style.</color>" + nl,
                "O Aventureiro troca entre tres estilos de combate para lidar com qualquer ameaca." +
                "<color=#CCD3E0>" + nl + nl +
                "< ! > Melee aguenta mais e bate forte de perto." + nl + nl +
                "< ! > Ranged e rapido e seguro de longe." + nl + nl +
                "< ! > Magia congela grupos e recarrega skills mais rapido." + nl + nl +
                "< ! > O Special Attack e a Oracao seguem o seu estilo atual.</color>" + nl);

            // passive

            Language.Add(prefix + "PASSIVE_NAME", "Combat Triangle", "Triangulo de Combate");
            // meleeArmorBonus is printed raw as armor points, while the speed and cooldown
            // values go through Pct as fractions. The Portuguese line swaps word order, putting
            // "recarga" before the number.
            Language.Add(prefix + "PASSIVE_DESCRIPTION",
                $"Each style grants a bonus. <style=cIsDamage>Melee</style>: <style=cIsUtility>+{AdventurerStaticValues.meleeArmorBonus} armor</style> and <style=cIsUtility>+{Pct(AdventurerStaticValues.meleeMoveSpeedBonus)} movement speed</style>. " +
                "<style=cIsDamage>Ranged</style>: <style=cIsUtility>+" + Pct(AdventurerStaticValues.rangedMoveSpeedBonus) + " movement speed</style>. " +
                "<style=cIsDamage>Magic</style>: <style=cIsUtility>" + Pct(1f - AdventurerStaticValues.magicCooldownMultiplier) + " faster cooldowns</style>.",
                $"Cada estilo da um bonus. <style=cIsDamage>Melee</style>: <style=cIsUtility>+{AdventurerStaticValues.meleeArmorBonus} armadura</style> e <style=cIsUtility>+{Pct(AdventurerStaticValues.meleeMoveSpeedBonus)} velocidade</style>. " +
                "<style=cIsDamage>Ranged</style>: <style=cIsUtility>+" + Pct(AdventurerStaticValues.rangedMoveSpeedBonus) + " velocidade</style>. " +
                "<style=cIsDamage>Magia</style>: <style=cIsUtility>recarga " + Pct(1f - AdventurerStaticValues.magicCooldownMultiplier) + " mais rapida</style>.");

            // primaries

            Language.Add(prefix + "PRIMARY_BASIC_NAME", "Basic Attack", "Basic Attack");
            // This primary defers to whichever weapon is chosen, so it prints no number. The
            // per-weapon keys below carry the figures.
            Language.Add(prefix + "PRIMARY_BASIC_DESCRIPTION", "Attack with the weapon chosen for your current style. Damage and speed depend on the weapon.",
                "Ataca com a arma escolhida para o seu estilo atual. O dano e a velocidade dependem da arma.");
            // Weapon names keep the item name unchanged in the Portuguese slot. Only the
            // descriptions are translated.
            Language.Add(prefix + "PRIMARY_SLASH_NAME", "Dragon Scimitar", "Dragon Scimitar");
            // swordDamageCoefficient is a damage fraction shown through Pct, so 2.4 would print
            // "240%". Pct is called separately for each language on the same value, so both
            // strings show the same figure.
            Language.Add(prefix + "PRIMARY_SLASH_DESCRIPTION", "<style=cIsUtility>Agile.</style> <style=cIsDamage>Melee</style>. Slash with your Dragon Scimitar for <style=cIsDamage>" + Pct(AdventurerStaticValues.swordDamageCoefficient) + " damage</style>. Changes with your style.",
                "<style=cIsUtility>Agile.</style> <style=cIsDamage>Melee</style>. Golpeia com a Dragon Scimitar causando <style=cIsDamage>" + Pct(AdventurerStaticValues.swordDamageCoefficient) + " de dano</style>. Muda com o seu estilo.");
            // Name only. The whip description that follows reads whipDamageCoefficient, not the
            // scimitar's value.
            Language.Add(prefix + "PRIMARY_WHIP_NAME", "Abyssal Whip", "Abyssal Whip");
            // "Twice the reach" and "Alcance 2x" are fixed text. The damage shown is the whip's own
            // whipDamageCoefficient.
            Language.Add(prefix + "PRIMARY_WHIP_DESCRIPTION", "<style=cIsUtility>Agile.</style> <style=cIsDamage>Melee</style>. Lash with your Abyssal Whip for <style=cIsDamage>" + Pct(AdventurerStaticValues.whipDamageCoefficient) + " damage</style>. <style=cIsUtility>Twice the reach</style> of the Dragon Scimitar, in a narrow line.",
                "<style=cIsUtility>Agile.</style> <style=cIsDamage>Melee</style>. Chicoteia com a Abyssal Whip causando <style=cIsDamage>" + Pct(AdventurerStaticValues.whipDamageCoefficient) + " de dano</style>. <style=cIsUtility>Alcance 2x</style> o da Dragon Scimitar, numa linha estreita.");
            // Name only. The maul's stun and its slowness appear only as words in the description
            // below.
            Language.Add(prefix + "PRIMARY_MAUL_NAME", "Elder Maul", "Elder Maul");
            // "Stunning" and "Slow" are fixed text. Only maulDamageCoefficient is read, through
            // Pct, so 3.6 prints "360%".
            Language.Add(prefix + "PRIMARY_MAUL_DESCRIPTION", "<style=cIsUtility>Agile.</style> <style=cIsDamage>Melee</style>. <style=cIsDamage>Stunning</style>. Smash with your Elder Maul for <style=cIsDamage>" + Pct(AdventurerStaticValues.maulDamageCoefficient) + " damage</style>. Slow.",
                "<style=cIsUtility>Agile.</style> <style=cIsDamage>Melee</style>. <style=cIsDamage>Atordoa</style>. Esmaga com a Elder Maul causando <style=cIsDamage>" + Pct(AdventurerStaticValues.maulDamageCoefficient) + " de dano</style>. Lenta.");
            // Name only. The description after it derives its two size bonuses from multipliers,
            // as its own comment explains.
            Language.Add(prefix + "PRIMARY_COLOSSAL_NAME", "Colossal Blade", "Colossal Blade");
            // colossalGolemMultiplier and colossalLargeMultiplier are shown less 1, as added bonuses
            // through Pct, so 1.25 reads "+25%". The "+" sign is literal text, so a multiplier of
            // 0.75 would show as "+-25%".
            Language.Add(prefix + "PRIMARY_COLOSSAL_DESCRIPTION", "<style=cIsUtility>Agile.</style> <style=cIsDamage>Melee</style>." +
                $" Swing your Colossal Blade for <style=cIsDamage>{Pct(AdventurerStaticValues.colossalDamageCoefficient)} damage</style>. Bigger enemies take more: <style=cIsDamage>+{Pct(AdventurerStaticValues.colossalGolemMultiplier - 1f)}</style> against large enemies, <style=cIsDamage>+{Pct(AdventurerStaticValues.colossalLargeMultiplier - 1f)}</style> against huge enemies and bosses. Slow.",
                "<style=cIsUtility>Agile.</style> <style=cIsDamage>Melee</style>." +
                $" Golpeia com a Colossal Blade causando <style=cIsDamage>{Pct(AdventurerStaticValues.colossalDamageCoefficient)} de dano</style>. Inimigos maiores levam mais: <style=cIsDamage>+{Pct(AdventurerStaticValues.colossalGolemMultiplier - 1f)}</style> em inimigos grandes, <style=cIsDamage>+{Pct(AdventurerStaticValues.colossalLargeMultiplier - 1f)}</style> em inimigos enormes e chefes. Lenta.");
            // The ranged primaries start here and keep the same Agile tag, style tag and layout as
            // the melee ones.
            Language.Add(prefix + "PRIMARY_ARROW_NAME", "Magic Shortbow", "Magic Shortbow");
            // arrowDamageCoefficient is the only value read here. This primary lists no extra
            // effect beyond the hit.
            Language.Add(prefix + "PRIMARY_ARROW_DESCRIPTION", "<style=cIsUtility>Agile.</style> <style=cIsDamage>Ranged</style>. Fire your Magic Shortbow for <style=cIsDamage>" + Pct(AdventurerStaticValues.arrowDamageCoefficient) + " damage</style>.",
                "<style=cIsUtility>Agile.</style> <style=cIsDamage>Ranged</style>. Atira com o Magic Shortbow causando <style=cIsDamage>" + Pct(AdventurerStaticValues.arrowDamageCoefficient) + " de dano</style>.");
            // Name only. The blowpipe text below mixes Pct fractions with whole-number formats.
            Language.Add(prefix + "PRIMARY_BLOWPIPE_NAME", "Toxic Blowpipe", "Toxic Blowpipe");
            // blowpipeVenomFraction goes through Pct as a share of the hit. blowpipeVenomDuration
            // and blowpipeMaxRange use the "0" format and print as whole numbers: a range of 37.6
            // prints "38 m". The "Agile." prefix is plain text joined ahead of the interpolated
            // part.
            Language.Add(prefix + "PRIMARY_BLOWPIPE_DESCRIPTION", "<style=cIsUtility>Agile.</style>" +
                $" <style=cIsDamage>Ranged</style>. <style=cIsDamage>Venom</style>. Fire fast darts for <style=cIsDamage>{Pct(AdventurerStaticValues.blowpipeDamageCoefficient)} damage</style>. Each hit deals <style=cIsDamage>{Pct(AdventurerStaticValues.blowpipeVenomFraction)}</style> more over {AdventurerStaticValues.blowpipeVenomDuration:0} s. Range {AdventurerStaticValues.blowpipeMaxRange:0} m.",
                "<style=cIsUtility>Agile.</style>" +
                $" <style=cIsDamage>Ranged</style>. <style=cIsDamage>Veneno</style>. Dardos rapidos de <style=cIsDamage>{Pct(AdventurerStaticValues.blowpipeDamageCoefficient)} de dano</style>. Cada acerto causa mais <style=cIsDamage>{Pct(AdventurerStaticValues.blowpipeVenomFraction)}</style> em {AdventurerStaticValues.blowpipeVenomDuration:0} s. Alcance de {AdventurerStaticValues.blowpipeMaxRange:0} m.");
            // Name only. The crossbow description reads five values, all of them through Pct.
            Language.Add(prefix + "PRIMARY_CROSSBOW_NAME", "Armadyl Crossbow", "Armadyl Crossbow");
            // Every value here passes through Pct, so each must be a fraction. A rubyBoltChance of
            // 0.06 prints "6%" and a rubyBoltHealthFraction of 0.2 prints "20%". The cap
            // rubyBoltMaxCoefficient is shown as a damage percent, like the base hit. The
            // Portuguese string repeats the same calls in the same order.
            Language.Add(prefix + "PRIMARY_CROSSBOW_DESCRIPTION", "<style=cIsUtility>Agile.</style> <style=cIsDamage>Ranged</style>. Fire heavy bolts for <style=cIsDamage>" + Pct(AdventurerStaticValues.crossbowDamageCoefficient) + " damage</style>. <style=cIsDamage>Ruby Bolt (e)</style>: " + Pct(AdventurerStaticValues.rubyBoltChance) + " chance to deal <style=cIsDamage>" + Pct(AdventurerStaticValues.rubyBoltHealthFraction) + " of the enemy's current health</style> (up to " + Pct(AdventurerStaticValues.rubyBoltMaxCoefficient) + " damage).",
                "<style=cIsUtility>Agile.</style> <style=cIsDamage>Ranged</style>. Virotes fortes de <style=cIsDamage>" + Pct(AdventurerStaticValues.crossbowDamageCoefficient) + " de dano</style>. <style=cIsDamage>Ruby Bolt (e)</style>: " + Pct(AdventurerStaticValues.rubyBoltChance) + " de chance de causar <style=cIsDamage>" + Pct(AdventurerStaticValues.rubyBoltHealthFraction) + " da vida atual do inimigo</style> (ate " + Pct(AdventurerStaticValues.rubyBoltMaxCoefficient) + " de dano).");
            // Name only. The description mentions Black Chinchompas under Rigour as fixed text,
            // with no separate value.
            Language.Add(prefix + "PRIMARY_CHINCHOMPA_NAME", "Chinchompa", "Chinchompa");
            // The damage figure is read from chinchompaDamageCoefficient. The splash radius is
            // shown as whole meters, and the splash ratio is a fraction shown through Pct.
            Language.Add(prefix + "PRIMARY_CHINCHOMPA_DESCRIPTION", "<style=cIsUtility>Agile.</style>" +
                $" <style=cIsDamage>Ranged</style>. Throw a Chinchompa for <style=cIsDamage>{Pct(AdventurerStaticValues.chinchompaDamageCoefficient)} damage</style>. <style=cIsUtility>Splash</style>: enemies within {AdventurerStaticValues.chinchompaSplashRadius:0} m of the target take <style=cIsDamage>{Pct(AdventurerStaticValues.chinchompaSplashFraction)}</style> of the hit. While Rigour is active, you throw Black Chinchompas.",
                "<style=cIsUtility>Agile.</style>" +
                $" <style=cIsDamage>Ranged</style>. Arremessa uma Chinchompa causando <style=cIsDamage>{Pct(AdventurerStaticValues.chinchompaDamageCoefficient)} de dano</style>. <style=cIsUtility>Splash</style>: inimigos ate {AdventurerStaticValues.chinchompaSplashRadius:0} m do alvo levam <style=cIsDamage>{Pct(AdventurerStaticValues.chinchompaSplashFraction)}</style> do acerto. Com a Rigour ativa, arremessa Black Chinchompas.");

            // staves

            Language.Add(prefix + "PRIMARY_BOLT_NAME", "Fire Surge", "Fire Surge");
            // boltDamageCoefficient is the base hit. surgeBurnFraction is a share of that hit
            // through Pct, and surgeBurnDuration is printed in whole seconds. Since both strings
            // use $ interpolation, any literal brace in the text would have to be doubled.
            Language.Add(prefix + "PRIMARY_BOLT_DESCRIPTION",
                $"<style=cIsDamage>Magic</style>. <style=cIsDamage>Ignite</style>. Cast Fire Surge with your Kodai Wand for <style=cIsDamage>{Pct(AdventurerStaticValues.boltDamageCoefficient)} damage</style>. Each hit burns for <style=cIsDamage>{Pct(AdventurerStaticValues.surgeBurnFraction)}</style> more over {AdventurerStaticValues.surgeBurnDuration:0} s.",
                $"<style=cIsDamage>Magia</style>. <style=cIsDamage>Queima</style>. Lanca Fire Surge com a Kodai Wand causando <style=cIsDamage>{Pct(AdventurerStaticValues.boltDamageCoefficient)} de dano</style>. Cada acerto queima causando mais <style=cIsDamage>{Pct(AdventurerStaticValues.surgeBurnFraction)}</style> em {AdventurerStaticValues.surgeBurnDuration:0} s.");
            // Name only. Each surge spell pairs a name key with a description key built the same
            // way.
            Language.Add(prefix + "PRIMARY_EARTH_SURGE_NAME", "Earth Surge", "Earth Surge");
            // earthSurgeArmorReduction uses the "0" format, not Pct, so it prints as armor points.
            // A value of 20 shows "20", while 0.2 would round to "0".
            Language.Add(prefix + "PRIMARY_EARTH_SURGE_DESCRIPTION",
                $"<style=cIsDamage>Magic</style>. Cast Earth Surge with your Kodai Wand for <style=cIsDamage>{Pct(AdventurerStaticValues.earthSurgeDamageCoefficient)} damage</style>. Hits <style=cIsUtility>reduce armor</style> by <style=cIsDamage>{AdventurerStaticValues.earthSurgeArmorReduction:0}</style> for {AdventurerStaticValues.earthSurgeDebuffDuration:0} s.",
                $"<style=cIsDamage>Magia</style>. Lanca Earth Surge com a Kodai Wand causando <style=cIsDamage>{Pct(AdventurerStaticValues.earthSurgeDamageCoefficient)} de dano</style>. O acerto <style=cIsUtility>reduz a armadura</style> do alvo em <style=cIsDamage>{AdventurerStaticValues.earthSurgeArmorReduction:0}</style> por {AdventurerStaticValues.earthSurgeDebuffDuration:0} s.");
            // Name only. The water text shares the splash layout of the Chinchompa description.
            Language.Add(prefix + "PRIMARY_WATER_SURGE_NAME", "Water Surge", "Water Surge");
            // The splash values are waterSplashRadius and waterSplashFraction, separate from the
            // Chinchompa ones, so the two splashes can be tuned apart.
            Language.Add(prefix + "PRIMARY_WATER_SURGE_DESCRIPTION",
                $"<style=cIsDamage>Magic</style>. Cast Water Surge with your Kodai Wand for <style=cIsDamage>{Pct(AdventurerStaticValues.waterSurgeDamageCoefficient)} damage</style>. <style=cIsUtility>Splash</style>: enemies within {AdventurerStaticValues.waterSplashRadius:0} m of the target take <style=cIsDamage>{Pct(AdventurerStaticValues.waterSplashFraction)}</style> of the hit.",
                $"<style=cIsDamage>Magia</style>. Lanca Water Surge com a Kodai Wand causando <style=cIsDamage>{Pct(AdventurerStaticValues.waterSurgeDamageCoefficient)} de dano</style>. <style=cIsUtility>Splash</style>: inimigos ate {AdventurerStaticValues.waterSplashRadius:0} m do alvo levam <style=cIsDamage>{Pct(AdventurerStaticValues.waterSplashFraction)}</style> do acerto.");
            // Name only. The wind text reads a damage coefficient and a stun radius.
            Language.Add(prefix + "PRIMARY_WIND_SURGE_NAME", "Wind Surge", "Wind Surge");
            // Only the damage coefficient and windSurgeStunRadius are read. "Half the force" and
            // the instant stun are fixed wording and won't follow a change to any knockback value.
            Language.Add(prefix + "PRIMARY_WIND_SURGE_DESCRIPTION",
                $"<style=cIsDamage>Magic</style>. Cast Wind Surge with your Kodai Wand for <style=cIsDamage>{Pct(AdventurerStaticValues.windSurgeDamageCoefficient)} damage</style>. <style=cIsUtility>Knocks</style> the target <style=cIsUtility>away</style> from you. Enemies within {AdventurerStaticValues.windSurgeStunRadius:0} m of the target are <style=cIsUtility>stunned</style> for an instant, which interrupts their attacks, and knocked away with half the force.",
                $"<style=cIsDamage>Magia</style>. Lanca Wind Surge com a Kodai Wand causando <style=cIsDamage>{Pct(AdventurerStaticValues.windSurgeDamageCoefficient)} de dano</style>. <style=cIsUtility>Empurra</style> o alvo <style=cIsUtility>para longe</style> de voce. Inimigos ate {AdventurerStaticValues.windSurgeStunRadius:0} m do alvo ficam <style=cIsUtility>atordoados</style> por um instante, o que interrompe os ataques deles, e sao empurrados com metade da forca.");
            // Name only. The staff's heal figures come from their own constants, apart from Blood
            // Barrage.
            Language.Add(prefix + "PRIMARY_SANGUINESTI_NAME", "Sanguinesti Staff", "Sanguinesti Staff");
            // The "1 in 6" chance is literal text. sanguinestiHealFraction and
            // sanguinestiHealMaxFraction go through Pct, so 0.5 and 0.06 show "50%" of damage and
            // "6%" of max health.
            Language.Add(prefix + "PRIMARY_SANGUINESTI_DESCRIPTION", "<style=cIsDamage>Magic</style>. Fire blood spells for <style=cIsDamage>" + Pct(AdventurerStaticValues.sanguinestiDamageCoefficient) + " damage</style>. Each hit has a <style=cIsHealing>1 in 6</style> chance to <style=cIsHealing>heal</style> you for " + Pct(AdventurerStaticValues.sanguinestiHealFraction) + " of the damage dealt (up to " + Pct(AdventurerStaticValues.sanguinestiHealMaxFraction) + " of max health).",
                "<style=cIsDamage>Magia</style>. Feiticos de sangue de <style=cIsDamage>" + Pct(AdventurerStaticValues.sanguinestiDamageCoefficient) + " de dano</style>. Cada acerto tem <style=cIsHealing>1 em 6</style> de chance de te <style=cIsHealing>curar</style> " + Pct(AdventurerStaticValues.sanguinestiHealFraction) + " do dano causado (ate " + Pct(AdventurerStaticValues.sanguinestiHealMaxFraction) + " da vida maxima).");
            // Name only. This is the last staff primary before the special attacks.
            Language.Add(prefix + "PRIMARY_TUMEKENS_NAME", "Tumeken's Shadow", "Tumeken's Shadow");
            // tumekensShadowCritBonus is shown as an added share after a literal "+", so 0.5 reads
            // "+50% more". The Portuguese text says "de dano" where the English says "more".
            Language.Add(prefix + "PRIMARY_TUMEKENS_DESCRIPTION", "<style=cIsDamage>Magic</style>. Fire powerful shadow orbs for <style=cIsDamage>" + Pct(AdventurerStaticValues.tumekensShadowDamageCoefficient) + " damage</style>. Critical hits deal up to <style=cIsDamage>+" + Pct(AdventurerStaticValues.tumekensShadowCritBonus) + " more</style>, scaling with critical chance.",
                "<style=cIsDamage>Magia</style>. Esferas de sombra fortes de <style=cIsDamage>" + Pct(AdventurerStaticValues.tumekensShadowDamageCoefficient) + " de dano</style>. O critico causa ate <style=cIsDamage>+" + Pct(AdventurerStaticValues.tumekensShadowCritBonus) + " de dano</style>, conforme a chance de critico.");

            // special and utility

            Language.Add(prefix + "SECONDARY_SPEC_NAME", "Special Attack", "Special Attack");
            // specEnergyRegenTime is printed with no format, so a whole float such as 60 shows
            // "60" but 62.5 shows its decimals. The "100%" here is literal text.
            Language.Add(prefix + "SECONDARY_SPEC_DESCRIPTION", $"Uses the spec weapon chosen for your current style. Each spec costs its OSRS special energy. Energy recharges <style=cIsUtility>100% in {AdventurerStaticValues.specEnergyRegenTime} s</style>, faster with cooldown reduction.",
                $"Usa a spec weapon escolhida para o seu estilo atual. Cada spec gasta a energia dela no OSRS. A energia recarrega <style=cIsUtility>100% em {AdventurerStaticValues.specEnergyRegenTime} s</style>, mais rapido com reducao de recarga.");
            // Loadout labels for the three weapon slots and their spec slots. The three spec keys
            // each hold the text "Spec", so renaming them means editing every key. Only the magic
            // weapon label differs between the two languages.
            Language.Add(prefix + "LOADOUT_MELEE_WEAPON", "Melee", "Melee");
            Language.Add(prefix + "LOADOUT_MELEE_SPEC", "Spec", "Spec");
            Language.Add(prefix + "LOADOUT_RANGED_WEAPON", "Ranged", "Ranged");
            Language.Add(prefix + "LOADOUT_RANGED_SPEC", "Spec", "Spec");
            Language.Add(prefix + "LOADOUT_MAGIC_WEAPON", "Magic", "Magia");
            Language.Add(prefix + "LOADOUT_MAGIC_SPEC", "Spec", "Spec");
            // Spec names keep the weapon name in English in both slots. The claws description
            // reuses the clawsTotalPct computed earlier.
            Language.Add(prefix + "SPEC_DRAGON_CLAWS_NAME", "Dragon Claws", "Dragon Claws");
            // The energy costs passed to EnergyEn and EnergyPt across these special attacks come
            // from the AdventurerStaticValues constants.
            Language.Add(prefix + "SPEC_DRAGON_CLAWS_DESCRIPTION", "<style=cIsDamage>Melee</style> Special Attack. 4 cascading slashes for <style=cIsDamage>" + clawsTotalPct + " total damage</style>." + EnergyEn(AdventurerStaticValues.clawsSpecEnergy),
                "Special Attack <style=cIsDamage>Melee</style>. 4 cortes em cascata, <style=cIsDamage>" + clawsTotalPct + " de dano no total</style>." + EnergyPt(AdventurerStaticValues.clawsSpecEnergy));
            // In the English text "Special Attack" follows the style tag, while the Portuguese
            // puts it first. In both, the energy sentence is appended last.
            Language.Add(prefix + "SPEC_ARMADYL_GODSWORD_NAME", "Armadyl Godsword", "Armadyl Godsword");
            // agsSpecDamageCoefficient and agsSpecCritBonus are fractions through Pct, so 0.25 for
            // the bonus reads "+25% more". The cost comes from agsSpecEnergy.
            Language.Add(prefix + "SPEC_ARMADYL_GODSWORD_DESCRIPTION", "<style=cIsDamage>Melee</style> Special Attack. One huge slash for <style=cIsDamage>" + Pct(AdventurerStaticValues.agsSpecDamageCoefficient) + " damage</style>. Critical hits deal up to <style=cIsDamage>+" + Pct(AdventurerStaticValues.agsSpecCritBonus) + " more</style>, scaling with critical chance." + EnergyEn(AdventurerStaticValues.agsSpecEnergy),
                "Special Attack <style=cIsDamage>Melee</style>. Um golpe enorme de <style=cIsDamage>" + Pct(AdventurerStaticValues.agsSpecDamageCoefficient) + " de dano</style>. O critico causa ate <style=cIsDamage>+" + Pct(AdventurerStaticValues.agsSpecCritBonus) + " de dano</style>, conforme a chance de critico." + EnergyPt(AdventurerStaticValues.agsSpecEnergy));
            // Name only. The dagger's per-stab figure is explained on its description.
            Language.Add(prefix + "SPEC_DRAGON_DAGGER_NAME", "Dragon Dagger", "Dragon Dagger");
            // The coefficient is per stab and the count "2" is fixed text, so the printed figure
            // covers one stab. With 1.15 each stab shows "115%", about 230% combined, and the
            // combined value is never printed.
            Language.Add(prefix + "SPEC_DRAGON_DAGGER_DESCRIPTION", "<style=cIsDamage>Melee</style> Special Attack. 2 quick stabs for <style=cIsDamage>" + Pct(AdventurerStaticValues.ddsSpecHitCoefficient) + " damage</style> each." + EnergyEn(AdventurerStaticValues.ddsSpecEnergy),
                "Special Attack <style=cIsDamage>Melee</style>. 2 estocadas rapidas de <style=cIsDamage>" + Pct(AdventurerStaticValues.ddsSpecHitCoefficient) + " de dano</style> cada." + EnergyPt(AdventurerStaticValues.ddsSpecEnergy));
            // rangedSpecialDamageCoefficient is the figure for each initial arrow and
            // venatorBounceDamageCoefficient the figure for each bounce. Both go through Pct, so
            // each must be a fraction.
            Language.Add(prefix + "SPEC_VENATOR_BOW_NAME", "Venator Bow", "Venator Bow");
            // venatorBounceCount is printed as it stands, with no Pct and no format. The "2
            // arrows" count is fixed text.
            Language.Add(prefix + "SPEC_VENATOR_BOW_DESCRIPTION", $"<style=cIsDamage>Ranged</style> Special Attack. 2 arrows for <style=cIsDamage>{Pct(AdventurerStaticValues.rangedSpecialDamageCoefficient)} damage</style> that bounce to <style=cIsUtility>{AdventurerStaticValues.venatorBounceCount} nearby enemies</style> for <style=cIsDamage>{Pct(AdventurerStaticValues.venatorBounceDamageCoefficient)} damage</style>." + EnergyEn(AdventurerStaticValues.venatorSpecEnergy),
                $"Special Attack <style=cIsDamage>Ranged</style>. 2 flechas de <style=cIsDamage>{Pct(AdventurerStaticValues.rangedSpecialDamageCoefficient)} de dano</style> que pulam para <style=cIsUtility>{AdventurerStaticValues.venatorBounceCount} inimigos proximos</style> com <style=cIsDamage>{Pct(AdventurerStaticValues.venatorBounceDamageCoefficient)} de dano</style>." + EnergyPt(AdventurerStaticValues.venatorSpecEnergy));
            // darkBowHitCoefficient is per arrow, as with the Dragon Dagger, so the printed number
            // is for one of the two arrows. "Ignores armor" is fixed text.
            Language.Add(prefix + "SPEC_DARK_BOW_NAME", "Dark Bow", "Dark Bow");
            // darkBowAttackSpeedBonus goes through Pct, so it must be a fraction; 0.5 shows "+50%
            // more". The "2 dragon arrows" count is fixed text.
            Language.Add(prefix + "SPEC_DARK_BOW_DESCRIPTION", "<style=cIsDamage>Ranged</style> Special Attack. 2 dragon arrows that <style=cIsUtility>always hit</style> the enemy closest to your aim for <style=cIsDamage>" + Pct(AdventurerStaticValues.darkBowHitCoefficient) + " damage</style> each. <style=cIsDamage>Ignores armor</style>. Deals up to <style=cIsDamage>+" + Pct(AdventurerStaticValues.darkBowAttackSpeedBonus) + " more</style>, scaling with attack speed." + EnergyEn(AdventurerStaticValues.darkBowSpecEnergy),
                "Special Attack <style=cIsDamage>Ranged</style>. 2 flechas de dragao que <style=cIsUtility>sempre acertam</style> o inimigo mais perto da mira com <style=cIsDamage>" + Pct(AdventurerStaticValues.darkBowHitCoefficient) + " de dano</style> cada. <style=cIsDamage>Ignora a armadura</style>. Causa ate <style=cIsDamage>+" + Pct(AdventurerStaticValues.darkBowAttackSpeedBonus) + " de dano</style>, conforme a velocidade de ataque." + EnergyPt(AdventurerStaticValues.darkBowSpecEnergy));
            // ballistaSpecDamageCoefficient goes through Pct. "Pierces every enemy in a line" is
            // fixed wording, with no count or range read.
            Language.Add(prefix + "SPEC_HEAVY_BALLISTA_NAME", "Heavy Ballista", "Heavy Ballista");
            // The displayed cost comes from ballistaSpecEnergy.
            Language.Add(prefix + "SPEC_HEAVY_BALLISTA_DESCRIPTION", "<style=cIsDamage>Ranged</style> Special Attack. A heavy bolt that <style=cIsUtility>pierces</style> every enemy in a line for <style=cIsDamage>" + Pct(AdventurerStaticValues.ballistaSpecDamageCoefficient) + " damage</style>." + EnergyEn(AdventurerStaticValues.ballistaSpecEnergy),
                "Special Attack <style=cIsDamage>Ranged</style>. Um dardo pesado que <style=cIsUtility>atravessa</style> todos os inimigos em linha com <style=cIsDamage>" + Pct(AdventurerStaticValues.ballistaSpecDamageCoefficient) + " de dano</style>." + EnergyPt(AdventurerStaticValues.ballistaSpecEnergy));
            // The Ice Barrage text reads no freeze duration, since "Freezing" is fixed text. Its
            // cost is barrageSpecEnergy, shared with the other three barrages, so all four show
            // the same cost.
            Language.Add(prefix + "SPEC_ICE_BARRAGE_NAME", "Ice Barrage", "Ice Barrage");
            // All four barrage texts show the same magicSpecialDamageCoefficient, so changing it
            // changes every barrage description.
            Language.Add(prefix + "SPEC_ICE_BARRAGE_DESCRIPTION", "<style=cIsDamage>Magic</style> Special Attack. <style=cIsUtility>Freezing</style> ice burst for <style=cIsDamage>" + Pct(AdventurerStaticValues.magicSpecialDamageCoefficient) + " damage</style>." + EnergyEn(AdventurerStaticValues.barrageSpecEnergy),
                "Special Attack <style=cIsDamage>Magia</style>. Explosao de gelo que <style=cIsUtility>congela</style>, <style=cIsDamage>" + Pct(AdventurerStaticValues.magicSpecialDamageCoefficient) + " de dano</style>." + EnergyPt(AdventurerStaticValues.barrageSpecEnergy));
            Language.Add(prefix + "SPEC_BLOOD_BARRAGE_NAME", "Blood Barrage", "Blood Barrage");
            // Reads its own heal share and cap, bloodBarrageHealFraction and
            // bloodBarrageHealMaxFraction, apart from the Sanguinesti Staff's values.
            Language.Add(prefix + "SPEC_BLOOD_BARRAGE_DESCRIPTION", "<style=cIsDamage>Magic</style> Special Attack. Blood burst for <style=cIsDamage>" + Pct(AdventurerStaticValues.magicSpecialDamageCoefficient) + " damage</style>. <style=cIsHealing>Heals</style> you for " + Pct(AdventurerStaticValues.bloodBarrageHealFraction) + " of the damage dealt (up to " + Pct(AdventurerStaticValues.bloodBarrageHealMaxFraction) + " of max health)." + EnergyEn(AdventurerStaticValues.barrageSpecEnergy),
                "Special Attack <style=cIsDamage>Magia</style>. Explosao de sangue de <style=cIsDamage>" + Pct(AdventurerStaticValues.magicSpecialDamageCoefficient) + " de dano</style>. <style=cIsHealing>Cura</style> " + Pct(AdventurerStaticValues.bloodBarrageHealFraction) + " do dano causado (ate " + Pct(AdventurerStaticValues.bloodBarrageHealMaxFraction) + " da vida maxima)." + EnergyPt(AdventurerStaticValues.barrageSpecEnergy));
            // shadowBarrageDamageReduction is a fraction through Pct, so 0.2 shows "20% less
            // damage". shadowBarrageDebuffDuration prints in whole seconds.
            Language.Add(prefix + "SPEC_SHADOW_BARRAGE_NAME", "Shadow Barrage", "Shadow Barrage");
            // Shows the slow as the share of speed lost, not as the raw factor. A shadowBarrageSlow
            // of 1 gives 1 - 1/2 = 0.5, shown as "50%", and 0.5 gives about 0.333, shown as "33%".
            // A value of -1 makes the division infinite, and values below 0 show a negative slow.
            Language.Add(prefix + "SPEC_SHADOW_BARRAGE_DESCRIPTION", $"<style=cIsDamage>Magic</style> Special Attack. Shadow burst for <style=cIsDamage>{Pct(AdventurerStaticValues.magicSpecialDamageCoefficient)} damage</style>. Enemies hit deal <style=cIsUtility>{Pct(AdventurerStaticValues.shadowBarrageDamageReduction)} less damage</style> and are <style=cIsUtility>slowed by {Pct(1f - (1f / (1f + AdventurerStaticValues.shadowBarrageSlow)))}</style> for {AdventurerStaticValues.shadowBarrageDebuffDuration:0} s." + EnergyEn(AdventurerStaticValues.barrageSpecEnergy),
                $"Special Attack <style=cIsDamage>Magia</style>. Explosao de sombra de <style=cIsDamage>{Pct(AdventurerStaticValues.magicSpecialDamageCoefficient)} de dano</style>. Os inimigos atingidos causam <style=cIsUtility>{Pct(AdventurerStaticValues.shadowBarrageDamageReduction)} menos dano</style> e ficam <style=cIsUtility>{Pct(1f - (1f / (1f + AdventurerStaticValues.shadowBarrageSlow)))} mais lentos</style> por {AdventurerStaticValues.shadowBarrageDebuffDuration:0} s." + EnergyPt(AdventurerStaticValues.barrageSpecEnergy));
            Language.Add(prefix + "SPEC_SMOKE_BARRAGE_NAME", "Smoke Barrage", "Smoke Barrage");
            // smokeBarragePoisonFraction is a share of the hit through Pct, and
            // smokeBarragePoisonDuration prints in whole seconds. Like the other barrages, it is
            // charged barrageSpecEnergy.
            Language.Add(prefix + "SPEC_SMOKE_BARRAGE_DESCRIPTION", $"<style=cIsDamage>Magic</style> Special Attack. Smoke burst for <style=cIsDamage>{Pct(AdventurerStaticValues.magicSpecialDamageCoefficient)} damage</style>. <style=cIsDamage>Poisons</style> enemies hit for <style=cIsDamage>{Pct(AdventurerStaticValues.smokeBarragePoisonFraction)}</style> more over {AdventurerStaticValues.smokeBarragePoisonDuration:0} s." + EnergyEn(AdventurerStaticValues.barrageSpecEnergy),
                $"Special Attack <style=cIsDamage>Magia</style>. Explosao de fumaca de <style=cIsDamage>{Pct(AdventurerStaticValues.magicSpecialDamageCoefficient)} de dano</style>. <style=cIsDamage>Envenena</style> os inimigos atingidos com mais <style=cIsDamage>{Pct(AdventurerStaticValues.smokeBarragePoisonFraction)}</style> em {AdventurerStaticValues.smokeBarragePoisonDuration:0} s." + EnergyPt(AdventurerStaticValues.barrageSpecEnergy));
            // volatileSpecDamageCoefficient is the base hit. The level line shows a single point
            // on the growth, the bonus at volatileLevelBonusLevel, not a per-level rate.
            Language.Add(prefix + "SPEC_VOLATILE_NIGHTMARE_STAFF_NAME", "Volatile Nightmare Staff", "Volatile Nightmare Staff");
            // volatileLevelBonusLevel uses the "0" format and shows as a whole level number. The
            // bonus and the crit cap go through Pct, so they must be fractions.
            Language.Add(prefix + "SPEC_VOLATILE_NIGHTMARE_STAFF_DESCRIPTION", $"<style=cIsDamage>Magic</style> Special Attack. A volatile blast that hits the enemy closest to your aim for <style=cIsDamage>{Pct(AdventurerStaticValues.volatileSpecDamageCoefficient)} damage</style>. Grows with level: <style=cIsDamage>+{Pct(AdventurerStaticValues.volatileLevelBonus)}</style> at level {AdventurerStaticValues.volatileLevelBonusLevel:0}. Critical hits deal up to <style=cIsDamage>+{Pct(AdventurerStaticValues.volatileSpecCritBonus)} more</style>, scaling with critical chance." + EnergyEn(AdventurerStaticValues.volatileSpecEnergy),
                $"Special Attack <style=cIsDamage>Magia</style>. Uma explosao volatil que acerta o inimigo mais perto da mira com <style=cIsDamage>{Pct(AdventurerStaticValues.volatileSpecDamageCoefficient)} de dano</style>. Cresce com o level: <style=cIsDamage>+{Pct(AdventurerStaticValues.volatileLevelBonus)}</style> no level {AdventurerStaticValues.volatileLevelBonusLevel:0}. O critico causa ate <style=cIsDamage>+{Pct(AdventurerStaticValues.volatileSpecCritBonus)} de dano</style>, conforme a chance de critico." + EnergyPt(AdventurerStaticValues.volatileSpecEnergy));
            // powerOfDeathDamageReduction is a fraction through Pct, so 0.5 reads "50% less
            // damage". powerOfDeathDuration prints in whole seconds.
            Language.Add(prefix + "SPEC_TOXIC_STAFF_OF_THE_DEAD_NAME", "Toxic Staff of the Dead", "Toxic Staff of the Dead");
            // The sotdSpecEnergy cost is the full energy bar, and the text says the attack deals no
            // damage. "Deals no damage" is fixed text.
            Language.Add(prefix + "SPEC_TOXIC_STAFF_OF_THE_DEAD_DESCRIPTION", $"<style=cIsDamage>Magic</style> Special Attack. <style=cIsUtility>Power of Death</style>: take <style=cIsUtility>{Pct(AdventurerStaticValues.powerOfDeathDamageReduction)} less damage</style> for {AdventurerStaticValues.powerOfDeathDuration:0} s. Deals no damage." + EnergyEn(AdventurerStaticValues.sotdSpecEnergy),
                $"Special Attack <style=cIsDamage>Magia</style>. <style=cIsUtility>Power of Death</style>: voce toma <style=cIsUtility>{Pct(AdventurerStaticValues.powerOfDeathDamageReduction)} menos dano</style> por {AdventurerStaticValues.powerOfDeathDuration:0} s. Nao causa dano." + EnergyPt(AdventurerStaticValues.sotdSpecEnergy));
            // The order Melee > Ranged > Magic and "No cooldown" are fixed wording. No constant
            // controls them.
            Language.Add(prefix + "UTILITY_SWITCH_NAME", "Switch Style", "Trocar Estilo");
            // Both strings carry the $ prefix but have no holes, so they act as plain literals,
            // except that any literal brace would need doubling.
            Language.Add(prefix + "UTILITY_SWITCH_DESCRIPTION", $"Cycle your combat style: <style=cIsDamage>Melee</style> > <style=cIsDamage>Ranged</style> > <style=cIsDamage>Magic</style>. Changes your <style=cIsUtility>Primary</style>, <style=cIsUtility>Special Attack</style>, <style=cIsUtility>Prayer</style> and passive bonus. No cooldown.",
                $"Troca o estilo de combate: <style=cIsDamage>Melee</style> > <style=cIsDamage>Ranged</style> > <style=cIsDamage>Magia</style>. Muda o seu <style=cIsUtility>Primario</style>, o <style=cIsUtility>Special Attack</style>, a <style=cIsUtility>Oracao</style> e o bonus da passiva. Sem recarga.");

            // prayers

            Language.Add(prefix + "SPECIAL_PRAYER_NAME", "Prayer", "Oracao");
            // rigourCritBonus is written with a literal "%" and not through Pct, so it must
            // hold percent points; a value of 10 shows "+10%". pietyArmorBonus and prayerDuration are
            // printed raw, so a non-whole float prints its decimals.
            Language.Add(prefix + "SPECIAL_PRAYER_DESCRIPTION", $"Activate your style's prayer for <style=cIsUtility>{AdventurerStaticValues.prayerDuration} seconds</style>. All grant <style=cIsDamage>+{Pct(AdventurerStaticValues.prayerDamageBonus)} damage</style>. " +
                $"<style=cIsDamage>Piety</style>: <style=cIsUtility>+{AdventurerStaticValues.pietyArmorBonus} armor</style>. <style=cIsDamage>Rigour</style>: <style=cIsUtility>+{AdventurerStaticValues.rigourCritBonus}% critical chance</style>. <style=cIsDamage>Augury</style>: <style=cIsUtility>{Pct(1f - AdventurerStaticValues.auguryCooldownMultiplier)} faster cooldowns</style>.",
                $"Ativa a oracao do seu estilo por <style=cIsUtility>{AdventurerStaticValues.prayerDuration} segundos</style>. Todas dao <style=cIsDamage>+{Pct(AdventurerStaticValues.prayerDamageBonus)} de dano</style>. " +
                $"<style=cIsDamage>Piety</style>: <style=cIsUtility>+{AdventurerStaticValues.pietyArmorBonus} de armadura</style>. <style=cIsDamage>Rigour</style>: <style=cIsUtility>+{AdventurerStaticValues.rigourCritBonus}% de chance de critico</style>. <style=cIsDamage>Augury</style>: <style=cIsUtility>recarga {Pct(1f - AdventurerStaticValues.auguryCooldownMultiplier)} mais rapida</style>.");
            // quickPrayerDuration uses default formatting, so a non-whole value shows its
            // decimals. redemptionCooldown in the same text uses the "0" format and always shows a
            // whole number.
            Language.Add(prefix + "SPECIAL_QUICK_PRAYERS_NAME", "Quick-prayers", "Quick-prayers");
            // The per-level heal is multiplied by 10 before Pct because the text states the gain
            // per 10 levels: 0.005 becomes 0.05 and prints "+5%". quickPrayerProtectReduction,
            // redemptionThreshold, redemptionHealBase and redemptionHealMax are fractions through
            // Pct, so 0.25 shows "25%". Each language's string is four joined interpolated pieces
            // in the same order.
            Language.Add(prefix + "SPECIAL_QUICK_PRAYERS_DESCRIPTION", $"Activate your style's prayer for <style=cIsUtility>{AdventurerStaticValues.quickPrayerDuration} seconds</style>, with its protection prayer and <style=cIsHealing>Redemption</style>. " +
                $"<style=cIsDamage>Protect from Melee</style>, <style=cIsDamage>Missiles</style> or <style=cIsDamage>Magic</style>: take <style=cIsUtility>{Pct(AdventurerStaticValues.quickPrayerProtectReduction)} less damage</style> from close attacks, from projectiles and shots, or from distant areas and damage over time. " +
                $"<style=cIsHealing>Redemption</style>: a hit that leaves you below {Pct(AdventurerStaticValues.redemptionThreshold)} health <style=cIsHealing>heals {Pct(AdventurerStaticValues.redemptionHealBase)}</style> of your maximum health " +
                $"(+{Pct(AdventurerStaticValues.redemptionHealPerLevel * 10f)} every 10 levels, up to {Pct(AdventurerStaticValues.redemptionHealMax)}), once every {AdventurerStaticValues.redemptionCooldown:0} s. <style=cIsDamage>Barrages</style> have double effect.",
                $"Ativa a oracao do seu estilo por <style=cIsUtility>{AdventurerStaticValues.quickPrayerDuration} segundos</style>, com a oracao de protecao e a <style=cIsHealing>Redemption</style>. " +
                $"<style=cIsDamage>Protect from Melee</style>, <style=cIsDamage>Missiles</style> ou <style=cIsDamage>Magic</style>: voce toma <style=cIsUtility>{Pct(AdventurerStaticValues.quickPrayerProtectReduction)} menos dano</style> de ataques de perto, de projeteis e tiros, ou de areas de longe e dano ao longo do tempo. " +
                $"<style=cIsHealing>Redemption</style>: um golpe que deixa a sua vida abaixo de {Pct(AdventurerStaticValues.redemptionThreshold)} <style=cIsHealing>cura {Pct(AdventurerStaticValues.redemptionHealBase)}</style> da vida maxima " +
                $"(+{Pct(AdventurerStaticValues.redemptionHealPerLevel * 10f)} a cada 10 levels, ate {Pct(AdventurerStaticValues.redemptionHealMax)}), uma vez a cada {AdventurerStaticValues.redemptionCooldown:0} s. Os <style=cIsDamage>Barrages</style> tem o efeito dobrado.");
        }
    }
}
