/*
 * Tests the EMELib thread engine, CEMEApiClass. EMEApi_Split_CEM cuts a mail body into one row for
 * each message in its quoted chain. EMEApi_Build_SBM_Export writes the messages of a thread to an
 * HTML file in a temporary folder, or merges new ones into it. EMEApi_Get_AEM_Count,
 * EMEApi_Get_AEM_ByIndex and EMEApi_GetSbmInfor read that file back. The same reply is supplied
 * both as HTML and as plain text, and the two forms must give the same sections.
 */
using System;
using System.IO;
using EMELib;
using Xunit;

namespace Tests.Engine
{
    public class ThreadEngineTests : IDisposable
    {
        /// <summary>
        /// Ends with a directory separator; only the build test writes here, which is why Dispose
        /// first checks that the folder exists.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "engine-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;

        /// <summary>
        /// Carol's reply, quoting Bob's message, which in turn quotes Alice's; each quoted message
        /// starts with an hr and a From/Sent/To/Subject header block.
        /// </summary>
        private const string HtmlReply =
            "<html><head><style>p {margin:0}</style></head><body><div><p>Thanks, see you then.</p></div>" +
            "<div><hr><p><b>From:</b> Bob Brown [mailto:bob@example.com]<br><b>Sent:</b> Tuesday, March 3, 2026 9:00 AM<br>" +
            "<b>To:</b> Carol White<br><b>Subject:</b> RE: Meeting</p></div><p>Tuesday works for me.</p>" +
            "<div><hr><p><b>From:</b> Alice Green &lt;alice@example.com&gt;<br><b>Sent:</b> Monday, March 2, 2026 8:00 AM<br>" +
            "<b>To:</b> Bob Brown<br><b>Cc:</b> Dan<br><b>Subject:</b> Meeting</p></div><p>Can we meet this week?<br>Any day is fine.</p></body></html>";

        /// <summary>
        /// The same chain as plain text, with each quoted message after an "-----Original
        /// Message-----" line.
        /// </summary>
        private const string TextReply =
            "Thanks, see you then.\r\n\r\n-----Original Message-----\r\nFrom: Bob Brown [mailto:bob@example.com]\r\n" +
            "Sent: Tuesday, March 3, 2026 9:00 AM\r\nTo: Carol White\r\nSubject: RE: Meeting\r\n\r\nTuesday works for me.\r\n\r\n" +
            "-----Original Message-----\r\nFrom: Alice Green <alice@example.com>\r\nSent: Monday, March 2, 2026 8:00 AM\r\n" +
            "To: Bob Brown\r\nCc: Dan\r\nSubject: Meeting\r\n\r\nCan we meet this week?\r\nAny day is fine.\r\n";

        public void Dispose()
        {
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        private static string[,] Split(string body)
        {
            string error;
            object sections;
            // The sender, recipient, empty CC, date and subject given here describe the outer mail
            // and fill its row, row 0.
            new CEMEApiClass().EMEApi_Split_CEM(1, body, "carol@example.com", "bob@example.com", "", "2026-03-03 10:00:00", "RE: RE: Meeting", out error, out sections);
            return (string[,])sections;
        }

        [Theory]
        [InlineData(HtmlReply)]
        [InlineData(TextReply)]
        public void AMailWithTwoQuotedRepliesSplitsIntoThreeSections(string body)
        {
            string[,] s = Split(body);

            // As the asserts show, the columns hold a hash (0), from (1), to (2), cc (3), date
            // (4), subject (5) and body (6).
            Assert.Equal(3, s.GetLength(0));
            Assert.Equal(new[] { "carol@example.com", "bob@example.com", "2026-03-03 10:00:00", "RE: RE: Meeting", "Thanks, see you then." },
                new[] { s[0, 1], s[0, 2], s[0, 4], s[0, 5], s[0, 6] });
            Assert.Equal(new[] { "Bob Brown [mailto:bob@example.com]", "Carol White", "Tuesday, March 3, 2026 9:00 AM", "RE: Meeting", "Tuesday works for me." },
                new[] { s[1, 1], s[1, 2], s[1, 4], s[1, 5], s[1, 6] });
            // Line breaks inside a message come back as <br> for both inputs, since the same
            // expected value serves the plain text reply too.
            Assert.Equal(new[] { "Alice Green <alice@example.com>", "Dan", "Monday, March 2, 2026 8:00 AM", "Meeting", "Can we meet this week?<br>Any day is fine." },
                new[] { s[2, 1], s[2, 3], s[2, 4], s[2, 5], s[2, 6] });
            // Also checks the cells not asserted above, such as the empty CC of rows 0 and 1,
            // which must be empty strings rather than null.
            foreach (string cell in s)
                Assert.NotNull(cell);
        }

        [Fact]
        public void TheSameQuotedTextGivesTheSameHashAndAnUnreadableBodyGivesNoSections()
        {
            string[,] html = Split(HtmlReply);
            string[,] text = Split(TextReply);
            string[,] other = Split("Something else.");

            // A quoted message hashes the same whether it was taken from HTML or from text, while
            // different messages hash differently.
            Assert.Equal(html[2, 0], text[2, 0]);
            Assert.Equal(html[1, 0], text[1, 0]);
            Assert.NotEqual(html[1, 0], html[2, 0]);
            Assert.NotEqual(html[0, 0], other[0, 0]);

            string error;
            object sections;
            // A null body gives no array and a non-empty error message.
            new CEMEApiClass().EMEApi_Split_CEM(1, null, "a", "b", "", "", "s", out error, out sections);
            Assert.Null(sections);
            Assert.NotEqual("", error);
        }

        [Fact]
        public void AThreadFileIsBuiltMergedWithASecondMailCountedAndReadBack()
        {
            CEMEApiClass engine = new CEMEApiClass();
            string path = "", error = "";
            int count = 0;
            // Bob's mail quotes Alice's; the engine names the file after the thread.
            string bobsMail = "<div>Tuesday works for me.</div><div><hr><b>From:</b> Alice Green &lt;alice@example.com&gt;<br><b>Sent:</b> Monday, March 2, 2026 8:00 AM<br><b>To:</b> Bob Brown<br><b>Cc:</b> Dan<br><b>Subject:</b> Meeting</div><div>Can we meet this week?<br>Any day is fine.</div>";
            // With 1 as the second argument the build starts the file anew, as for the first mail
            // of a run. Bob's own message plus Alice's quoted one give a count of 2, and
            // "CID1:agenda.txt" is the attachment string stored with Bob's message.
            engine.EMEApi_Build_SBM_Export(folder, 1, bobsMail, "ENTRY-BOB", "bob@example.com", "Carol White", "", "2026-03-03 09:00:00", "RE: Meeting", "CID1:agenda.txt", ref path, ref count, ref error);
            string firstPath = path;
            Assert.Equal(2, count);
            Assert.StartsWith(folder, path);
            // The thread's file name contains no apostrophe.
            Assert.DoesNotContain("'", Path.GetFileName(path));

            // Carol's reply quotes both: only her own message is new.
            path = "";
            // With 0 the build merges into the file it finds; Bob's and Alice's messages are
            // already there, so only Carol's is added, giving the same path and a count of 3.
            engine.EMEApi_Build_SBM_Export(folder, 0, HtmlReply, "ENTRY-CAROL", "carol@example.com", "bob@example.com", "", "2026-03-03 10:00:00", "RE: RE: Meeting", "", ref path, ref count, ref error);
            Assert.Equal(firstPath, path);
            Assert.Equal(3, count);

            int counted = 0;
            engine.EMEApi_Get_AEM_Count(path, ref counted);
            Assert.Equal(3, counted);

            string entryID, subject, newBody, from = "", date = "", to = "", cc = "", attachments = "";
            // The index counts from 0 in the order GetSbmInfor lists the messages, oldest first,
            // so index 1 is Bob's message.
            engine.EMEApi_Get_AEM_ByIndex(path, 1, out entryID, ref from, ref date, ref to, ref cc, out subject, ref attachments, out newBody);
            Assert.Equal(new[] { "ENTRY-BOB", "bob@example.com", "2026-03-03 09:00:00", "RE: Meeting", "CID1:agenda.txt", "Tuesday works for me." },
                new[] { entryID, from, date, subject, attachments, newBody });

            object infor = null;
            int total = engine.EMEApi_GetSbmInfor(path, ref infor);
            string[,] m = (string[,])infor;
            Assert.Equal(3, total);
            // Oldest first: Alice's quoted message (no entry ID), then Bob's, then Carol's.
            Assert.Equal(new[] { "", "ENTRY-BOB", "ENTRY-CAROL" }, new[] { m[0, 0], m[1, 0], m[2, 0] });
            // Alice's row gives her subject, date, sender, To, CC and an empty last column.
            Assert.Equal(new[] { "Meeting", "Monday, March 2, 2026 8:00 AM", "Alice Green <alice@example.com>", "Bob Brown", "Dan", "" },
                new[] { m[0, 1], m[0, 2], m[0, 3], m[0, 4], m[0, 5], m[0, 6] });

            // A first build of a new run writes the file anew.
            engine.EMEApi_Build_SBM_Export(folder, 1, "Only this.", "ENTRY-X", "x@example.com", "", "", "2026-03-04 09:00:00", "Meeting", "", ref path, ref count, ref error);
            // The earlier three messages are gone, leaving only this one.
            Assert.Equal(1, count);
            // Set to 5 so the assert proves that the call writes 0 for a missing file rather than
            // leaving the value untouched.
            int none = 5;
            engine.EMEApi_Get_AEM_Count(Path.Combine(folder, "missing.html"), ref none);
            Assert.Equal(0, none);
        }
    }
}
