/*
 * swaps the chance shrine's failure chat line for a custom one when the failing player is this
 * machine's only local user and is playing Adventurer; every other message goes to the original
 * method unchanged.
 */
using RoR2;

namespace OldSchoolRain.Survivors.Adventurer.Components
{
    //replaces the chance shrine's fail message when the lone local player's Adventurer caused it
    public static class AdventurerShrineMessage
    {
        private const string failToken = "SHRINE_CHANCE_FAIL_MESSAGE";

        public static void Hook()
        {
            On.RoR2.Chat.AddMessage_ChatMessageBase += Chat_AddMessage;
        }

        private static void Chat_AddMessage(On.RoR2.Chat.orig_AddMessage_ChatMessageBase orig, ChatMessageBase message)
        {
            // if the check throws, the exception is logged and replace stays false, so the
            // original message still goes through.
            bool replace = false;
            try
            {
                replace = IsOwnShrineFail(message);
            }
            catch (System.Exception exception)
            {
                Log.Error("mensagem do Shrine of Chance: " + exception);
            }
            if (replace)
            {
                Chat.AddMessage(AdventurerStaticValues.shrineFailChatMessage);
                return;
            }
            orig(message);
        }

        private static bool IsOwnShrineFail(ChatMessageBase message)
        {
            if (!(message is Chat.SubjectFormatChatMessage subjectMessage) || subjectMessage.baseToken != failToken)
                return false;
            // split-screen sessions with more than one local user keep the normal message.
            if (LocalUserManager.readOnlyLocalUsersList.Count != 1)
                return false;
            // the subject must be a network user owned by this machine, and its body must have
            // AdventurerStyleController.
            NetworkUser user = subjectMessage.subjectAsNetworkUser;
            if (!user || user.localUser == null)
                return false;
            CharacterBody body = subjectMessage.subjectAsCharacterBody;
            return body && body.GetComponent<AdventurerStyleController>();
        }
    }
}
