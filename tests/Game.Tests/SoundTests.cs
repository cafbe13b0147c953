using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    // J8: a sound list button streams the catalogue clip to the robot as ADPCM; the dropdown and the index form pick it too.
    public class SoundTests : EngineTest
    {
        [Fact]
        public void ASoundListButtonStreamsTheClipToTheRobot()
        {
            Scenes.StartRemoteController(RobotType.DRAWER);
            Device.Robot robot = Scenes.ConnectRobot();
            AudioClip clip = Resources.Load<AudioClip>("Robot SFX/siren");
            float[] wave = new float[clip.samples];
            // A 100 Hz sine at half scale replaces the clip's data, so the decoded stream can be
            // checked against a known wave.
            for (int i = 0; i < wave.Length; i++) wave[i] = 0.5f * Mathf.Sin(2 * Mathf.PI * 100 * i / clip.frequency);
            clip.SetData(wave, 0);

            GUI_remote_controller.s_current._sound_list.transform.Find("content/sound_item_1").GetComponent<Button>().onClick.Invoke();
            // The LED bit of value 4 is set while the clip streams and is cleared once it has
            // ended.
            Assert.Equal(4, robot.led & 4);
            Run(clip.length + 0.1f);
            Assert.Equal(0, robot.led & 4);
            // 66 codes per sixtieth of a second is 3960 a second. At 40 codes per 20-byte packet
            // that is about 99 packets a second, hence the range just under length × 100.
            Assert.InRange(robot.adpcm.Count, (int)(clip.length * 100) - 2, (int)(clip.length * 100));
            // each frame's 800 samples at 48 kHz become 66 at 4 kHz, from the block's first sample to its end
            var adpcm = new box.ADPCM();
            int k = 0;
            foreach (byte[] p in robot.adpcm) {
                Assert.Equal(20, p.Length);
                foreach (byte b in p)
                    foreach (int code in new[] { b & 15, b >> 4 }) {
                        // Block k / 66 (integer division) starts at that many sixtieths. Its
                        // samples lie 1 / (65 × 60) s apart. For k = 67: 1/60 + 1/3900 s.
                        double t = k / 66 / 60.0 + k % 66 / (65 * 60.0), y = adpcm.Decode((byte)code) / 32768.0;
                        // The first 16 codes are not checked. Every later one must be within 0.03
                        // of full scale of the sine.
                        if (k++ >= 16) Assert.InRange(y - 0.5 * Math.Sin(2 * Math.PI * 100 * t), -0.03, 0.03);
                    }
            }
        }

        [Fact]
        public void TheDropdownAndTheIndexFormPlayTheChosenSound()
        {
            Scenes.StartRemoteController(RobotType.DRAWER);
            Scenes.ConnectRobot();
            GUI_remote_controller rc = GUI_remote_controller.s_current;
            AudioSource source = PlayerRobot.s_current.GetComponent<RobotControllerBLE>().BLEBot.GetComponent<AudioSource>();
            Assert.Equal(new[] { "Siren", "Horn", "Laugh" }, rc._dp_sound.options.Select(o => o.text));
            Assert.Equal(new[] { 0, 1, 2 }, new SoundCollector().getArrayActiveId()); // a catalogue not yet loaded loads first
            rc._dp_sound.value = 1;
            // With no index, the dropdown's choice plays: option 1, the horn.
            rc.GUI_PlaySound();
            Assert.Equal("horn", source.clip.name);
            Run(0.3f);
            rc.GUI_PlaySound(2);
            Assert.Equal("laugh", source.clip.name);
        }
    }
}
