/*
 * Declares an empty base object and six empty nested subclasses that only serve as distinct type
 * arguments, such as the generic ConnectPowerUpToBoardBus events the dashboard controller listens
 * for.
 */
using Jalbelio.Base;
using UnityEngine;

/*
    Game Board Insertable.
*/
namespace AlraVex {
    public class GameBoardInsertable : MHObject {
        public class UseHint : GameBoardInsertable {
        }
        public class UseUndo : GameBoardInsertable {
        }
        public class BuyMagic : GameBoardInsertable {
        }
        public class UseMagic : GameBoardInsertable {
        }
        public class AutoEnd : GameBoardInsertable {
        }
        public class CardHint : GameBoardInsertable {
        }
    }
}
