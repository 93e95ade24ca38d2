/*
 * Base class for the device cards: it holds a card's view model, ANT+ connector and device, and
 * lets callers clear the card's assigned user.
 */
using Rhino.NortaRex.Devices;
using Rhino.NortaRex.Helper;
using Rhino.NortaRex.Model;
using Rhino.NortaRex.ViewModels;
using Rhino.NortaRex.Views.Cards;

namespace Rhino.NortaRex.Views.Cards
{
    public class Card : View
    {
        public VM_Card vm;
        public AntConnector antConnector;
        public ds_AntPlus device;
        /// <summary>
        /// Does nothing when no view model is attached.
        /// </summary>
        public void DeleteUser() {
            if (vm == null)
            {
                return;
            }
            vm.User = null;
        }
    }
}
