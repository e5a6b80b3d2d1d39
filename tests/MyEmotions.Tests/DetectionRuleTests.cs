/*
 * Checks when the detector stays silent or speaks only once. The tests drive the host's actions,
 * or call game methods directly on objects the host did not set up, and count the lines that Shown
 * collects.
 */
using MyEmotions.Emotions.Situations;
using UnityEngine;
using Xunit;

namespace MyEmotions.Tests
{
    /// <summary>The detector's rules, through the patched game methods.</summary>
    public sealed class DetectionRuleTests : HostTest
    {
        private readonly Player _player;

        /// <summary>The host, started by the base constructor, sets the local player.</summary>
        public DetectionRuleTests() => _player = Player.m_localPlayer!;

        [Fact]
        public void AStateHeldOverSeveralFramesSpeaksOnce() =>
            Assert.Single(Shown("encumbered on", "wait 0.2"));

        [Theory]
        [InlineData("shelter on")]
        [InlineData("rested on")]
        [InlineData("biome Swamp")]
        public void WhatThePlayerAlreadyIsOnTheFirstFrameSaysNothing(string state) =>
            Assert.Empty(Shown(state, "wait 0.1"));

        [Fact]
        public void FogIsBelievedOnlyAfterASecond()
        {
            // Fog must last over a second: nothing after 0.5 s, and a line once the total reaches
            // 1.1 s.
            Assert.Empty(Shown("fog on", "wait 0.5"));
            Assert.NotEmpty(Shown("wait 0.6"));
        }

        [Fact]
        public void ArrowsDepletedOnlyAfterArrowsWereSeenWithTheBow_ABowIsNotADrawnWeapon()
        {
            // Without a bow, arrows reaching zero are silent. Equipping the bow says BowEquipped
            // and not WeaponDrawn. Arrows that were never seen above zero with the bow stay
            // silent.
            Assert.Empty(Shown("arrows 5", "arrows 0"));
            AssertSays(EmotionSituation.BowEquipped, new[] { "equip bow", "wait 0.1" });
            Assert.Empty(Shown("arrows 0"));
        }

        [Fact]
        public void SteppingAboardWhileSteeringReportsSailingOnly() =>
            AssertSays(EmotionSituation.SailingStarted, new[] { "steer on", "aboard on" });

        [Fact]
        public void HitsFromOtherPlayersAreIgnored()
        {
            var otherPlayer = new GameObject("Other").AddComponent<Player>();
            // The attacker is itself a Player, and such a hit is ignored.
            Assert.Empty(Shown(() => _player.Damage(new HitData { m_attacker = otherPlayer })));
        }

        [Fact]
        public void ADeathsquitoPassesNoName() =>
            Assert.Equal("Bitten by {enemy}", Shown("set EN.Situations.DeathsquitoAttack Phrases Bitten by {enemy}", "hit Deathsquito")[^1]);

        [Fact]
        public void EventsWithoutArmyOrRaidInTheirNameAndEventEndsAreIgnored()
        {
            Assert.Empty(Shown("event wolves"));
            var randEventSystem = new GameObject("Events").AddComponent<RandEventSystem>();
            // A name without "army" or "raid" is silent. With true as the second argument the call
            // is an event end, which is silent even for an army event.
            Assert.Empty(Shown(() => randEventSystem.SetActiveEvent(new RandomEvent { m_name = "army_eikthyr" }, true)));
        }

        [Fact]
        public void ATreeHitThatLeavesHealthIsIgnored()
        {
            var tree = new GameObject("Beech").AddComponent<TreeBase>();
            // A tree hit for half its health is not a felling.
            Assert.Empty(Shown(() => tree.Damage(new HitData { m_hitType = HitData.HitType.Tree, m_damage = tree.m_health / 2 })));
        }

        [Fact]
        public void AnItemStandOutsideABossStoneIsIgnored()
        {
            var itemStand = new GameObject("itemstand").AddComponent<ItemStand>();
            Assert.Empty(Shown(() => itemStand.UseItem(_player, new ItemDrop.ItemData())));
        }

        [Fact]
        public void AFailedTeleportMealOrPickupIsIgnored()
        {
            // Two teleports, and further down two picks of the same raspberry, give one line each.
            // Eating a bare item with no consumable type gives none.
            Assert.Single(Shown(() =>
            {
                _player.TeleportTo(default, Quaternion.identity, true);
                _player.TeleportTo(default, Quaternion.identity, true);
            }));
            Assert.Empty(Shown(() => _player.EatFood(new ItemDrop.ItemData())));
            var raspberry = new GameObject("Raspberry").AddComponent<Pickable>();
            Assert.Single(Shown(() =>
            {
                raspberry.Interact(_player, false, false);
                raspberry.Interact(_player, false, false);
            }));
        }

        [Fact]
        public void AfterThePluginIsDestroyedNothingSpeaks()
        {
            // After the plug-in is destroyed, even eating stays silent.
            Host.Stop();
            Assert.Empty(Shown("eat"));
        }
    }
}
