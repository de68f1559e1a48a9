// Stand-in, not the real thing: the questionnaires ("exams") the client pops up are pages of the
// service that are not in this tree. PopupExam only records, once per questionnaire and process,
// that the screen asked for it; nothing is shown.
using SolreRa.Shared.Recorder;
using System;
using System.Collections.Generic;

namespace GARLEZO.Client.Services.Exams
{
    public static class ExamService
    {
        private static readonly HashSet<string> asked = new HashSet<string>();

        /// <summary>
        /// The screens call this whenever the state the questionnaire is about is shown, so only
        /// the first call for a name counts.
        /// </summary>
        public static void PopupExam(string examName)
        {
            lock (asked)
            {
                if (!asked.Add(examName))
                {
                    return;
                }
            }
            Logger.Info.LogFastV("exam asked (stand-in, not shown):", examName);
        }
    }
}
