// [build]: the example's start (with a swing and a style switch), and the OSRS readers (sprites, model file, poser, spotanims) over the placeholder data.
using System;
using System.Buffers.Binary;
using System.IO;
using System.Linq;
using OldSchoolRain.Modules.Osrs;
using OldSchoolRain.Survivors.Adventurer;
using RoR2;
using UnityEngine;
using Xunit;

namespace OldSchoolRain.Tests
{
    public class FoundationTests
    {
        /// <summary>
        /// Builds a path under the OsrsData folder beside the plugin's assembly; for example,
        /// Data("sprites", "a.png") gives that folder's sprites/a.png, so the tests read the files
        /// the plugin itself would load.
        /// </summary>
        static string Data(params string[] parts) =>
            Path.Combine(new[] { Path.GetDirectoryName(typeof(OldSchoolRainPlugin).Assembly.Location), "OsrsData" }.Concat(parts).ToArray());

        [Fact]
        public void TheExampleStartsThePlugInThenShowsAScimitarSwingAndASwitchToRangedFromTypedKeys()
        {
            Game.Load();
            // The expected damage text is the scimitar's coefficient times the Adventurer prefab's
            // base damage, printed with at most one decimal, so it still matches if either value
            // changes.
            float damage = AdventurerWeapons.dragonScimitar.damageCoefficient * BodyCatalog.FindBodyPrefab(Game.Adventurer).GetComponent<CharacterBody>().baseDamage;
            // The README's input: wait 10 steps, hold primary 130, utility 1, wait 20.
            string printed = Game.RunExample(new string('\n', 10) + string.Concat(Enumerable.Repeat("1\n", 130)) + "3\n" + new string('\n', 20));
            // Each expected piece must appear in the printed output in this order: the Awake
            // messages, the run, the swing with its sound and damage, then the switch with its
            // sound and the buff swap.
            Game.InOrder(printed, "Awake: config em", "Awake: Adventurer pronto", "Awake: pacote de conteudo registrado", "run: OSRSAdventurerBody and LemurianBody",
                "state Weapon: SlashCombo", "sound " + AdventurerWeapons.dragonScimitar.attackSound, $"damage {damage:0.#} to LemurianBody",
                "state Aux: SwitchStyle", "sound OsrsEquipRanged", "buff + " + AdventurerBuffs.rangedStyleBuff.name, "buff - " + AdventurerBuffs.meleeStyleBuff.name);
        }

        [Fact]
        public void OsrsSpritesLoadsAPlaceholderPngAndWarnsOfAMissingOne()
        {
            Game.Load();
            byte[] png = File.ReadAllBytes(Data("sprites", "icon_scimitar.png"));
            Sprite sprite = OsrsSprites.Load("icon_scimitar");
            Assert.Equal("icon_scimitar", sprite.name);
            // In a PNG, bytes 16 and 20 are the IHDR width and height as big-endian ints, so the
            // sprite must cover the whole image at its own size.
            Assert.Equal(new Rect(0f, 0f, BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(16)), BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(20))), sprite.rect);

            // A missing file gives null rather than throwing, and the logged warning names the
            // relative path that was looked for.
            Assert.Null(OsrsSprites.Load("no_such_sprite"));
            Assert.Contains(Game.log, line => line.StartsWith("Warning") && line.Contains(Path.Combine("sprites", "no_such_sprite.png")));
        }

        [Fact]
        public void ASequenceMovesTheModelsPointsAndResetPutsThemBack()
        {
            OsrsModelData data = OsrsModelData.Load(Data("adventurer.osrs"));
            var poser = new OsrsPoser(data, data.Loadout("default_dragonscimitar"));
            // The rest pose is cloned so that it keeps its values through any change Apply makes
            // to the poser's arrays.
            float[][] rest = { (float[])poser.X.Clone(), (float[])poser.Y.Clone(), (float[])poser.Z.Clone() };
            OsrsSequence slash = data.Sequence("slash");
            // Samples the slash a third of the way through, inside the sequence rather than at its
            // first frame.
            poser.Apply(slash, slash.seconds / 3f, false, OsrsFilter.NotLeave, slash.leave);
            // This is the largest change of any single coordinate over the three axes; for
            // example, a point going from 3 to 5.5 on Y gives 2.5, which passes the threshold of
            // 1.
            float moved = new[] { poser.X, poser.Y, poser.Z }.Zip(rest, (now, was) => now.Zip(was, (a, b) => Math.Abs(a - b)).Max()).Max();
            Assert.True(moved > 1f, "slash moved the points by " + moved);
            poser.Reset();
            // The arrays are compared element by element, so Reset must restore every coordinate
            // exactly.
            Assert.Equal(rest, new[] { poser.X, poser.Y, poser.Z });
        }

        [Fact]
        public void SpotanimsOsrsReadsEachSpotanimWithItsFrames()
        {
            var spotanims = OsrsSpotanimData.Read(Data("spotanims.osrs"));
            Assert.Contains("dark_bow_cast", spotanims.Keys);
            Assert.Contains("sanguinesti_heal", spotanims.Keys);
            Assert.All(spotanims, pair =>
            {
                OsrsSpotanim s = pair.Value;
                Assert.Equal(pair.Key, s.name);
                Assert.True(s.FaceCount > 0 && s.frames.Length > 0 && s.seconds > 0f, s.name);
                // Every frame needs a vertex for the highest index in faceA and one opacity per
                // face.
                Assert.All(s.frames, f => Assert.True(f.vertices.Length > s.faceA.Max() && f.opacity.Length == s.FaceCount, s.name));
            });
        }

        // A header of magic and version (an int for the model file, a byte for spotanims), then zeros.
        [Theory]
        [InlineData(true, "OSRX", 1)]
        [InlineData(true, "OSRS", 2)]
        [InlineData(true, "OS", -1)]
        [InlineData(false, "OSSX", 1)]
        [InlineData(false, "OSSP", 2)]
        [InlineData(false, "OS", -1)]
        public void AFileWithAWrongHeaderIsRefused(bool model, string magic, int version)
        {
            // The process id in the name keeps test processes that run at once from sharing a
            // file.
            string path = Path.Combine(Path.GetTempPath(), "OldSchoolRainTests-" + Environment.ProcessId + "-bad.osrs");
            var bytes = System.Text.Encoding.ASCII.GetBytes(magic).ToList();
            // Model files take a four-byte int version in machine byte order, and spotanim files
            // take one byte. A version of -1 ends the file straight after the magic.
            if (version >= 0) bytes.AddRange(model ? BitConverter.GetBytes(version) : new[] { (byte)version });
            // After a full header, 64 zero bytes follow, so the file does not end at the header.
            if (version >= 0) bytes.AddRange(new byte[64]);
            File.WriteAllBytes(path, bytes.ToArray());
            try
            {
                // The finally block deletes the file even when the assertion fails.
                Assert.Throws<InvalidDataException>(() => { if (model) OsrsModelData.Load(path); else OsrsSpotanimData.Read(path); });
            }
            finally { File.Delete(path); }
        }
    }
}
