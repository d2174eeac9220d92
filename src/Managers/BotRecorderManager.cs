/*
 * Hands out four fixed on-screen rectangles to BotRecorder components in order, storing the slot
 * index and rectangle on the recorder and flagging it as having a slot.
 */
using System.Collections.Generic;
using BetterBots.Components;
using UnityEngine;

namespace BetterBots.Managers
{
    public static class BotRecorderManager
    {
        static List<BotRecorder> s_recorders = new();

        public static void RegisterBotRecorder(BotRecorder recorder)
        {
        }

        private static void AssignSlotIndex(BotRecorder recorder)
        {
            // The index starts at -1, so the first call gives slot 0 (x 400) and the fourth gives
            // slot 3 (x 1200).
            s_lastGuiSlotIndex++;
            recorder.m_guiSlotIndex = s_lastGuiSlotIndex;
            recorder.m_guiSlot = s_guiSlots[s_lastGuiSlotIndex];
            recorder.m_hasGuiSlot = true;
        }

        public static void DeRegisterRecorder(BotRecorder recorderDestroyed)
        {
        }

        static int s_lastGuiSlotIndex = -1;

        /// <summary>
        /// All slots share the same y and height and differ only in x.
        /// </summary>
        static Rect[] s_guiSlots = new Rect[]
            {
                new Rect(400f, m_recty, 500f, m_height),
                new Rect(700f, m_recty, 500f, m_height),
                new Rect(1000f, m_recty, 500f, m_height),
                new Rect(1200f, m_recty, 500f, m_height)
            };

        private const float m_recty = 300f;
        public const float m_height = 2000f;
        public const bool m_guiManagerEnabled = false;
    }
}
