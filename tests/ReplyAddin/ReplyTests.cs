using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Xml;
using DevComponents.AdvTree;
using EMEClassLibrary;
using ReplyEmailsExcelAddin;
using Tests.Helpers;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace Tests.ReplyAddin
{
    /// <summary>
    /// The reply add-in on a workbook made by the export: one row per mail, reply text typed
    /// in column I of one row, a recipient known only by a name in the other.
    /// </summary>
    public class ReplyTests : IDisposable
    {
        /// <summary>
        /// R1 goes to an address and to a recipient known only by a bare name; R2's subject already
        /// starts with "RE: ".
        /// </summary>
        private readonly ExportFixture box = new ExportFixture(
            ExportFixture.Mail("R1", "Alice Green", "alice@example.com", "carol@example.com;Frank", "Project kickoff", "2026-03-02T09:00:00", "<html><body><div>Can we meet?</div></body></html>"),
            ExportFixture.Mail("R2", "Bob Brown", "bob@example.com", "carol@example.com", "RE: Budget", "2026-03-03T10:00:00", "<html><body><div>Numbers attached.</div></body></html>"));
        private readonly Excel.Application excel = new Excel.Application();
        private readonly Excel.Workbook workbook;
        private readonly Excel.Worksheet sheet;

        public ReplyTests()
        {
            BackgroundWorker worker;
            DoWorkEventArgs e = ExportFixture.Work(out worker);
            // Mode 5 with the default descending order puts R2 in row 2 and R1 in row 3; licensed
            // is true, so both are written.
            ExportMail.Export(worker, e, box.Select("R1", "R2"), ExportFixture.Method(5), "", true);
            // Opened in the test class's own Excel instance, which Dispose quits.
            workbook = excel.Workbooks.Open(box.Workbooks().Single(), Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value);
            sheet = (Excel.Worksheet)workbook.Worksheets[1];
            // Row 2 is Bob's newer mail; its reply text is typed in column I.
            ((Excel.Range)sheet.Cells[2, 9]).Value2 = "Thanks Bob, the numbers look good.";
        }

        public void Dispose()
        {
            excel.Quit();
            box.Dispose();
        }

        private XmlDocument Map(string name)
        {
            // ParticipantMap.xml sits directly in the save folder; other map files sit in the
            // folder Participants.MapFolder gives for this workbook.
            return Participants.LoadMap(name == "ParticipantMap.xml" ? box.SaveFolder + name : Participants.MapFolder(workbook) + "\\" + name);
        }

        [Fact]
        public void TheParticipantDocumentListsEveryoneWithTheirRowsAsReplyEmailsReadsIt()
        {
            List<Participant> people = Participants.Read(workbook, Map("ParticipantMap.xml"));
            // Marking one person as chosen shows up as Status 1 in the document, while the others
            // stay at 0.
            people.Single(p => p.Address == "bob@example.com").Chosen = true;
            XmlDocument doc = Participants.ToDocument(people);

            Assert.IsType<XmlDeclaration>(doc.ChildNodes[0]);
            XmlElement root = (XmlElement)doc.ChildNodes[1];
            // Each participant appears once, whether sender or recipient; the recipient with no
            // address keeps the name in Address.
            Assert.Equal(new[] { "bob@example.com", "carol@example.com", "alice@example.com", "Frank" }, root.ChildNodes.Cast<XmlElement>().Select(p => p.GetAttribute("Address")));
            XmlElement bob = (XmlElement)root.ChildNodes[0];
            Assert.Equal(new[] { "1", "True", "False", "False", "", "Bob Brown" }, new[] { "Status", "From", "To", "CC", "NewAddress", "Alias" }.Select(bob.GetAttribute));
            Assert.Equal("<Sheet Index=\"1\" ID=\"\"><Row Index=\"2\" Subject=\"Budget\" CustomizeEmailContentIsEmpty=\"False\" /></Sheet>", bob.InnerXml);
            XmlElement carol = (XmlElement)root.ChildNodes[1];
            Assert.Equal(new[] { "0", "False", "True" }, new[] { "Status", "From", "To" }.Select(carol.GetAttribute));
            // The mailbox owner received both mails, so both rows are listed; row 3, R1's row, has
            // no reply text, hence True.
            Assert.Equal(new[] { "2", "3" }, carol.SelectNodes("Sheet/Row/@Index").Cast<XmlAttribute>().Select(a => a.Value));
            Assert.Equal("True", ((XmlElement)carol.SelectSingleNode("Sheet/Row[@Index='3']")).GetAttribute("CustomizeEmailContentIsEmpty"));
            Assert.Equal("Alice Green", ((XmlElement)root.ChildNodes[2]).GetAttribute("Alias"));
            // The first participant's LastMail is R2's sent time.
            Assert.Equal(new DateTime(2026, 3, 3, 10, 0, 0), people[0].LastMail);
        }

        [Fact]
        public void RepliesGoToTheMappedMailsAndAnInvalidAddressMarksItsRow()
        {
            List<Participant> people = Participants.Read(workbook, Map("ParticipantMap.xml"));
            // Two people are chosen: R2's sender, who has an address, and the recipient known only
            // by name.
            people.Where(p => p.Address == "bob@example.com" || p.Address == "Frank").ToList().ForEach(p => p.Chosen = true);
            RepliedEmails replies = new RepliedEmails();
            SendEmailCompleteEventArgs totals = null;
            int steps = 0, started = 0;
            replies.SendEmailStartEventHandler += (s, e) => started = e.Count;
            replies.SendEmailStepEventHandler += (s, e) => steps++;
            replies.SendEmailCompleteEventHandler += (s, e) => totals = e;
            // Called before sending; afterwards column A holds a failed row's message.
            replies.ResetErrorRows(workbook);

            int count = replies.ReplyEmails(Participants.ToDocument(people), Map("ParticipantAndEmailMap.xml"), "Default text.", workbook);

            XmlDocument mailbox = new XmlDocument();
            mailbox.Load(box.MailboxPath);
            XmlElement sent = (XmlElement)mailbox.SelectSingleNode("/Mailbox/Folder[@Type='SentMail']/Mail");
            // Both chosen people are counted at the start and as steps, but only one has an
            // address: one success and one failure.
            Assert.Equal(new[] { 2, 2, 1, 1 }, new[] { count, started, totals.SuccessfullTotal, totals.FailedTotal });
            Assert.Equal(2, steps);
            Assert.Single(mailbox.SelectNodes("/Mailbox/Folder[@Type='SentMail']/Mail"));
            // "RE: " is put in front again, even though R2's subject already starts with it.
            Assert.Equal("RE: RE: Budget", sent.GetAttribute("Subject"));
            Assert.Equal("bob@example.com", ((XmlElement)sent.SelectSingleNode("To")).GetAttribute("Address"));
            string body = sent.SelectSingleNode("HTMLBody").InnerText;
            Assert.Contains("Hi&nbsp;Bob Brown,<br><br>Thanks Bob, the numbers look good.", body);
            Assert.Contains("Numbers attached.", body);
            // The failure is written in column A of R1's row 3, while the sent row 2 stays empty.
            Assert.Equal("Invalid address", ((Excel.Range)sheet.Cells[3, 1]).Value2);
            Assert.Null(((Excel.Range)sheet.Cells[2, 1]).Value2);
        }

        [Fact]
        public void ARowWhoseReplyTextIsGoneBeforeSendingGetsTheDefaultText()
        {
            List<Participant> people = Participants.Read(workbook, Map("ParticipantMap.xml"));
            people.Single(p => p.Address == "bob@example.com").Chosen = true;
            // The participant document is built while row 2 still has its reply text; the text is
            // cleared only after that.
            XmlDocument participantDoc = Participants.ToDocument(people);
            ((Excel.Range)sheet.Cells[2, 9]).Value2 = null;
            RepliedEmails replies = new RepliedEmails();
            SendEmailCompleteEventArgs totals = null;
            replies.SendEmailStartEventHandler += (s, e) => { };
            replies.SendEmailStepEventHandler += (s, e) => { };
            replies.SendEmailCompleteEventHandler += (s, e) => totals = e;

            replies.ReplyEmails(participantDoc, Map("ParticipantAndEmailMap.xml"), "Default text.", workbook);

            XmlDocument mailbox = new XmlDocument();
            mailbox.Load(box.MailboxPath);
            Assert.Equal(1, totals.SuccessfullTotal);
            Assert.Contains("Hi&nbsp;Bob Brown,<br><br>Default text.", mailbox.SelectSingleNode("/Mailbox/Folder[@Type='SentMail']/Mail/HTMLBody").InnerText);
        }

        /// <summary>
        /// A two-cell node: the first cell's text is the node's Text, which Sorted returns, and the
        /// second cell holds a date string or nothing.
        /// </summary>
        private static Node Person(string name, string date)
        {
            Node node = new Node();
            node.Cells.Add(new Cell(name) { TagString = name });
            node.Cells.Add(new Cell(date) { TagString = date });
            return node;
        }

        private static string[] Sorted(AdvTreeItemComparer comparer)
        {
            AdvTree tree = new AdvTree();
            // Four people whose name order differs from their date order, one of them with an
            // empty date.
            foreach (Node node in new[] { Person("bob", "2026-03-07 09:00"), Person("Alice", "2026-03-06 14:10"), Person("carol", ""), Person("dan", "2026-03-08 18:30") })
                tree.Nodes.Add(node);
            tree.Nodes.Sort(comparer);
            return tree.Nodes.Cast<Node>().Select(n => n.Text).ToArray();
        }

        [Fact]
        public void TheComparerSortsTextAndDatesBothWays()
        {
            // Ascending and descending text sorts put the names in exactly opposite orders.
            Assert.Equal(new[] { "Alice", "bob", "carol", "dan" }, Sorted(new AdvTreeItemComparer(0, true, ReplyEmailsExcelAddin.Utils.ColumnType.Text)));
            Assert.Equal(new[] { "dan", "carol", "bob", "Alice" }, Sorted(new AdvTreeItemComparer(0, false, ReplyEmailsExcelAddin.Utils.ColumnType.Text)));
            // A missing date counts as now, the newest.
            Assert.Equal(new[] { "Alice", "bob", "dan", "carol" }, Sorted(new AdvTreeItemComparer(1, true, ReplyEmailsExcelAddin.Utils.ColumnType.DateTime)));
            // Descending by date puts the missing date first, because it counts as now.
            Assert.Equal(new[] { "carol", "dan", "bob", "Alice" }, Sorted(new AdvTreeItemComparer(1, false, ReplyEmailsExcelAddin.Utils.ColumnType.DateTime)));
            // The same date, and two missing ones, compare equal either way round.
            AdvTreeItemComparer byDate = new AdvTreeItemComparer(1, false, ReplyEmailsExcelAddin.Utils.ColumnType.DateTime);
            // Compare returns 0 for equal dates in both argument orders, and for two missing
            // dates.
            Assert.Equal(new[] { 0, 0, 0 }, new[] { byDate.Compare(Person("a", "2026-03-06 14:10"), Person("b", "2026-03-06 14:10")), byDate.Compare(Person("b", "2026-03-06 14:10"), Person("a", "2026-03-06 14:10")), byDate.Compare(Person("a", ""), Person("b", "")) });
        }
    }
}
