/*
 * Exercises the view models against devices heard through a test stick and against the server that
 * the shared fixture starts. The card test follows a trainer's live values and swaps in a linked
 * power meter and heart-rate strap. It also checks every state the card reports. The workout test
 * seeds 21 workouts, then drives paging, sorting, search and time filtering, waiting with
 * Eventually for the view model's background loads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ANT_Managed_Library;
using Rhino.NortaRex.Devices;
using Rhino.NortaRex.Model;
using Rhino.NortaRex.Services;
using Rhino.NortaRex.ViewModels;
using Xunit;
using static Rhino.NortaRex.Tests.DeviceTests;

namespace Rhino.NortaRex.Tests
{
    [Collection("server")]
    public class ViewModelTests
    {
        /// <summary>
        /// Taking the fixture makes xUnit start the server before these tests run, though the
        /// instance is not kept.
        /// </summary>
        public ViewModelTests(TrainingServerFixture server)
        {
        }

        [Fact]
        public void Card_LiveValuesFollowItsLinkedDevices_AndExecuteSwitchesItsTrainer()
        {
            var connector = PluggedStick();
            Hear(1701, 17, 0, 0, 0, 0, 0, 0, 0, 0);
            Hear(2101, 11, 0, 0, 0, 0, 0, 0, 0, 0);
            Hear(3101, 120, 0, 0, 0, 0, 0, 0, 0, 0);
            // The indexes rely on discoveredDevices keeping the order in which the three IDs were
            // heard.
            var trainer = connector.discoveredDevices[0];
            var meter = connector.discoveredDevices[1];
            var strap = connector.discoveredDevices[2];
            var states = new List<DeviceState>();
            // states.Add records each state the card reports, so the whole sequence can be checked
            // at the end.
            var card = new VM_Card(trainer, states.Add);

            card.Execute();
            ChannelOf(connector, trainer).HandBroadcast(new byte[] { 0x19, 1, 85, 0, 0, 0xF4, 0x01, 0 }, new ANT_ChannelID(1701, 17, 5));
            ChannelOf(connector, trainer).HandBroadcast(new byte[] { 0x10, 25, 0, 0, 0x8D, 0x20, 0xFF, 0 }, new ANT_ChannelID(1701, 17, 5));
            Assert.Equal("1701", card.TrainerId);
            Assert.Equal(500, card.Power);
            Assert.Equal("30kph", card.Speed);
            Assert.Equal(0, card.Cadence);

            card.Device_Power = meter;
            card.Device_HeartRate = strap;
            meter.Connect();
            strap.Connect();
            ChannelOf(connector, meter).HandBroadcast(new byte[] { 0x10, 1, 0xFF, 92, 0, 0, 0x2C, 0x01 }, new ANT_ChannelID(2101, 11, 5));
            ChannelOf(connector, strap).HandBroadcast(new byte[] { 0, 0, 0, 0, 0, 0, 0, 141 }, new ANT_ChannelID(3101, 120, 5));
            // With a power meter linked, the card's power comes from the meter rather than the
            // trainer's earlier 500.
            Assert.Equal(300, card.Power);
            Assert.Equal(92, card.Cadence);
            Assert.Equal(141, card.HeartRate);

            // A second Execute disconnects the trainer, which completes the five-state sequence
            // checked below.
            card.Execute();
            Assert.Equal(DeviceState.Disconnected, trainer.State);
            Assert.Equal(new[] { DeviceState.Connecting, DeviceState.Searching, DeviceState.Connected, DeviceState.Disconnecting, DeviceState.Disconnected }, states);
            card.DisconnectAll();
            // The empty list shows that no channel stays in use, including those of the meter and
            // the strap.
            Assert.Empty(connector.usedChannels);
        }

        [Fact]
        public async Task WorkoutList_SortsFiltersAndLoadsTheNextPageOnScroll()
        {
            await TrainingServerFixture.SignIn();
            var service = new WorkoutService();
            for (var i = 1; i <= 21; i++)
            {
                // 5000 ticks puts these workouts outside the ≤30 time filter tested at the end.
                await service.AddAndSync(new Workout { Name = "分页" + i.ToString("00"), TotalTicks = 5000 });
            }

            var vm = new VM_Workouts();
            await TrainingServerFixture.Eventually(() => vm.ItemList.Count > 0);
            // The most recently added workout heads the unsorted first page.
            Assert.Equal("分页21", vm.ItemList[0].Data.name);

            // A sort asked for while the search's page loads is loaded after it.
            vm.SearchWord = "分页";
            vm.Sort(vm.NameSort);
            // A page holds 20 items, so the 21st arrives only with the next Load.
            await TrainingServerFixture.Eventually(() => vm.ItemList.Count == 20 && vm.ItemList[0].Data.name == "分页01" && vm.ItemList.All(c => c.Data.name.StartsWith("分页")));
            // Load(false) appends the next page instead of reloading, taking the list to 21 items.
            vm.Load(false);
            await TrainingServerFixture.Eventually(() => vm.ItemList.Count == 21);
            Assert.Equal(Enumerable.Range(1, 21).Select(i => "分页" + i.ToString("00")), vm.ItemList.Select(c => c.Data.name));

            // Choosing the same sort again reverses it, so 21 comes first.
            vm.Sort(vm.NameSort);
            await TrainingServerFixture.Eventually(() => vm.ItemList.Count == 20 && vm.ItemList[0].Data.name == "分页21");

            vm.SearchWord = "";
            await TrainingServerFixture.Eventually(() => vm.ItemList.Any(c => !c.Data.name.StartsWith("分页")));
            vm.FilterViewModel.SelectedTimes.Add("≤30");
            await TrainingServerFixture.Eventually(() => vm.ItemList.Any(c => c.Data.name == "甜区巡航"));
            // ToArray takes a snapshot so the check does not enumerate a list that loads may still
            // change; every item must be within 1800 ticks once ≤30 is chosen.
            Assert.All(vm.ItemList.ToArray(), c => Assert.True(c.Data.TotalTicks <= 1800));
        }
    }
}
