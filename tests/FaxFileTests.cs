/*
 * Integration tests for the inbox, outbox, sent and archive folders and for the TIFF helpers, each
 * run against a server reached through Spool.Connect. Jobs are queued with sendFax through Send,
 * Option and Dest. After each action the folder is listed again through Spool.List before its
 * Files are read, and the test checks states, allowed actions and the last error. The FDALib
 * collection keeps these tests from running in parallel with ServerTests.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using RALDALIA;
using Xunit;

namespace Tests
{
    [Collection("FDALib")]
    public class FaxFileTests
    {
        static readonly string Fax = Path.Combine(Spool.Sample, "recvq", "fax000001.tif");

        static FolderServer.SendOption Option()
        {
            FolderServer.SendOption option = new FolderServer.SendOption();
            option.MaxDials = 3;
            option.MaxTries = 2;
            // KillTime is in seconds: the outbox test expects the job's KillTime to be about 3600
            // s ahead.
            option.KillTime = 3600;
            option.Notify = (int)FileSend.ENOTIFY.DONE;
            option.PageChop = (int)FileSend.EPAGECHOP.EPC_LAST;
            option.Modem = "ttyM0";
            option.TTS = "";
            return option;
        }

        static FolderServer.SendDest Dest(string number)
        {
            FolderServer.SendDest dest = new FolderServer.SendDest();
            dest.Number = number;
            // External goes out as is, and Receiver repeats the number, so the job for 802 reads
            // To 802.
            dest.External = "9";
            dest.Receiver = "To " + number;
            return dest;
        }

        static List<string> Send(FolderServer server, int count)
        {
            string[] ids;
            // With count 3 the numbers are 801, 802 and 803, and ids comes back in that order,
            // which the tests rely on when they index it.
            Assert.True(server.sendFax(Fax, Enumerable.Range(1, count).Select(i => Dest("80" + i)).ToArray(), Option(), out ids));
            return ids.ToList();
        }

        [Fact]
        public void InboxListsChownsSavesAndDeletes()
        {
            FolderServer server = Spool.Connect();
            FolderInbox inbox = Spool.Folder<FolderInbox>(server);
            Assert.Equal(new[] { "fax000001.tif", "fax000002.tif" }, Spool.List(inbox));
            FileRecv fax = (FileRecv)inbox.Files["fax000001.tif"];
            // Pages and FileSize are strings; the first sample fax has 3 pages in 764 bytes.
            Assert.Equal(new[] { "fax000001.tif", "3", "764" }, new[] { fax.Filename, fax.Pages, fax.FileSize });
            Assert.Equal("1", ((FileRecv)inbox.Files["fax000002.tif"]).Pages);
            Assert.NotEmpty(fax.RecvTime);
            Assert.Equal((int)(FaxFile.EACTION.CHOWN | FaxFile.EACTION.EXTRACT | FaxFile.EACTION.DELETE), fax.Action);

            List<string> first = new List<string> { "fax000001.tif" };
            // The two owners are stored joined by a comma; Owner shows alice's display name and
            // leaves support as it is.
            Assert.True(inbox.Chown(first, new[] { "alice", "support" }));
            // Listed again so that Files reflects the new owners.
            Spool.List(inbox);
            Assert.Equal(new[] { "alice,support", "Alice,support" }, new[] { inbox.Files["fax000001.tif"].OwnerUID, inbox.Files["fax000001.tif"].Owner });
            Assert.Equal("", inbox.Files["fax000002.tif"].OwnerUID);

            string[] saved;
            // Save copies each file under Spool.Saved with its own name; the first copy matches
            // the sample byte for byte.
            Assert.True(inbox.Save(Spool.List(inbox), out saved));
            Assert.Equal(new[] { "fax000001.tif", "fax000002.tif" }.Select(n => Path.Combine(Spool.Saved, n)), saved);
            Assert.Equal(File.ReadAllBytes(Fax), File.ReadAllBytes(saved[0]));

            Assert.True(inbox.Delete(first));
            Assert.Equal(new[] { "fax000002.tif" }, Spool.List(inbox));
            // Delete removes the file from the server's recvq directory, not just from the
            // listing.
            Assert.False(File.Exists(Path.Combine(Spool.Dir(server), "recvq", "fax000001.tif")));
        }

        [Fact]
        public void SendFaxPutsOneJobPerDestinationInTheOutbox()
        {
            FolderServer server = Spool.Connect();
            FolderOutbox outbox = Spool.Folder<FolderOutbox>(server);
            List<string> ids = Send(server, 2);
            // One job per destination, listed in the order of ids.
            Assert.Equal(ids, Spool.List(outbox));
            FileSend job = (FileSend)outbox.Files[ids[1]];
            Assert.Equal(new object[] { "802", "9", "To 802", "ttyM0", "admin", "管理员" }, new object[] { job.Number, job.External, job.Receiver, job.Modem, job.OwnerUID, job.Owner });
            // JobID is the numeric id; TotPages is the 3 pages of the sample and NPages is 0 until
            // the job is sent; MaxDials and MaxTries come from Option.
            Assert.Equal(new[] { int.Parse(ids[1]), 3, 2, 3, 0 }, new[] { job.JobID, job.MaxDials, job.MaxTries, job.TotPages, job.NPages });
            Assert.Equal(FileSend.ENOTIFY.DONE, job.Notify);
            Assert.Equal(FileSend.EPAGECHOP.EPC_LAST, job.PageChop);
            Assert.Equal(FileSend.ESTATE.READY, job.State);
            // The 10 s window absorbs the time the send took.
            Assert.InRange((job.KillTime - DateTime.Now).TotalSeconds, 3590, 3600);
            Assert.InRange((DateTime.Now - job.SendTime).TotalSeconds, 0, 10);

            string[] result;
            string text = Path.Combine(Spool.Dir(server), "users");
            // The users file is not a fax, and the error names the file.
            Assert.False(server.sendFax(text, new[] { Dest("1") }, Option(), out result));
            Assert.Contains(text, FaxDllAPI.GetLastError());
            Assert.False(server.sendFax(Fax, new FolderServer.SendDest[0], Option(), out result));
            Assert.Equal("No destination", FaxDllAPI.GetLastError());
        }

        [Fact]
        public void OutboxJobsMoveByTheirState()
        {
            FolderServer server = Spool.Connect();
            FolderOutbox outbox = Spool.Folder<FolderOutbox>(server);
            FolderSent sent = Spool.Folder<FolderSent>(server);
            List<string> ids = Send(server, 3);
            // job lists the outbox before each lookup, so the state it reads is current.
            Func<int, FileSend> job = i => { Spool.List(outbox); return (FileSend)outbox.Files[ids[i]]; };
            Func<int, List<string>> one = i => new List<string> { ids[i] };

            Spool.List(outbox);
            Assert.True(outbox.Suspend(one(0)));
            Assert.Equal(FileSend.ESTATE.SUSPENDED, job(0).State);
            // With the ready job added, SUBMIT and DELETE drop out of the suspended job's own
            // flags, which are shown next.
            Assert.Equal((int)(FaxFile.EACTION.CANCEL | FaxFile.EACTION.EXTRACT), outbox.GetFileAction(ids.Take(2).ToList()));
            Assert.Equal((int)(FaxFile.EACTION.SUBMIT | FaxFile.EACTION.CANCEL | FaxFile.EACTION.DELETE | FaxFile.EACTION.EXTRACT), outbox.GetFileAction(one(0)));
            Assert.True(outbox.Resubmit(one(0)));
            Assert.Equal(FileSend.ESTATE.READY, job(0).State);

            Assert.True(outbox.Sendnow(one(1)));
            Assert.Equal(FileSend.ESTATE.ACTIVE, job(1).State);
            Assert.Equal((int)(FaxFile.EACTION.INTERRUPT | FaxFile.EACTION.EXTRACT), outbox.GetFileAction(one(1)));
            // An active job can't be suspended; Interrupt is what takes it back to SUSPENDED.
            Assert.False(outbox.Suspend(one(1)));
            Assert.Contains("does not allow", FaxDllAPI.GetLastError());
            Assert.True(outbox.Interrupt(one(1)));
            Assert.Equal(FileSend.ESTATE.SUSPENDED, job(1).State);

            Assert.True(server.ManualSendJob(ids[2]));
            // After the manual send the job is no longer in the outbox, so a second try fails and
            // the error names the job.
            Assert.False(server.ManualSendJob(ids[2]));
            Assert.Contains(ids[2], FaxDllAPI.GetLastError());
            Assert.True(outbox.Cancel(one(0)));
            Assert.Equal(new[] { ids[1] }, Spool.List(outbox));
            // Sent lists the manually sent job before the cancelled one, and cancelling leaves the
            // job FAILED with Cancelled in its status.
            Assert.Equal(new[] { ids[2], ids[0] }, Spool.List(sent));
            FileSend done = (FileSend)sent.Files[ids[2]], cancelled = (FileSend)sent.Files[ids[0]];
            // The done job sent all 3 pages on one dial and one try.
            Assert.Equal(new object[] { FileSend.ESTATE.DONE, 3, 1, 1 }, new object[] { done.State, done.NPages, done.NDials, done.NTries });
            Assert.Equal(FileSend.ESTATE.FAILED, cancelled.State);
            Assert.Contains("Cancelled", cancelled.Status);

            Assert.True(sent.Resend(new List<string> { ids[2] }));
            // Resend adds a new job beside ids[1], with the original number and MaxDials and no
            // dials yet.
            FileSend again = (FileSend)outbox.Files[Spool.List(outbox).Single(id => id != ids[1])];
            Assert.Equal(new object[] { FileSend.ESTATE.READY, "803", "To 803", 3, 0 }, new object[] { again.State, again.Number, again.Receiver, again.MaxDials, again.NDials });
            Assert.True(sent.Delete(new List<string> { ids[0] }));
            Assert.Equal(new[] { ids[2] }, Spool.List(sent));
        }

        [Fact]
        public void ArchiveListsSavesAndDeletes()
        {
            FolderServer server = Spool.Connect();
            FolderArchive archive = Spool.Folder<FolderArchive>(server);
            Assert.Equal(new[] { "fax000100.tif" }, Spool.List(archive));
            FileNormal file = (FileNormal)archive.Files["fax000100.tif"];
            // The archived sample is 260 bytes, and the saved copy must match that size.
            Assert.Equal(new[] { "fax000100.tif", "260" }, new[] { file.Filename, file.FileSize });
            Assert.NotEmpty(file.ModifyTime);
            string[] saved;
            Assert.True(archive.Save(Spool.List(archive), out saved));
            Assert.Equal(260, new FileInfo(saved.Single()).Length);
            Assert.True(archive.Delete(Spool.List(archive)));
            Assert.Empty(Spool.List(archive));
        }

        static string TiffInfo(string path)
        {
            // Output is read to the end before WaitForExit, so a full pipe can't stall the tool.
            Process info = Process.Start(new ProcessStartInfo("tiffinfo", path) { UseShellExecute = false, RedirectStandardOutput = true });
            string text = info.StandardOutput.ReadToEnd();
            info.WaitForExit();
            return text;
        }

        [Fact]
        public void PrintAttachJoinsTiffsAndStampsOnAPage()
        {
            FaxDllAPI api = FaxDllAPI.Instance;
            int pages = 0;
            string joined = api.PrintAttach(new[] { Fax, Path.Combine(Spool.Sample, "archive", "fax000100.tif") }, true, false, ref pages);
            Assert.Equal(4, pages);
            // Splitting on TIFF Directory gives one piece more than there are pages: 4 pages make
            // 5 pieces.
            Assert.Equal(4, TiffInfo(joined).Split(new[] { "TIFF Directory" }, StringSplitOptions.None).Length - 1);
            // A non-TIFF input makes the join fail with an empty path, and the error names that
            // input.
            Assert.Equal("", api.PrintAttach(new[] { Fax, Path.Combine(Spool.Sample, "config") }, true, false, ref pages));
            Assert.Contains("config", FaxDllAPI.GetLastError());

            FaxDllAPI.FONT_DATA font = new FaxDllAPI.FONT_DATA();
            font.name = "宋体";
            font.size = 12;
            Assert.True(api.TIFWriteText(joined, "已收到", 1, 10, 20, font));
            string[] directories = TiffInfo(joined).Split(new[] { "TIFF Directory" }, StringSplitOptions.None);
            // Page numbers start at 0: page 1 lands in directories[2], because directories[0] is
            // the text before the first directory, and page 4 of a 4-page file fails.
            Assert.Contains("ImageDescription: 10,20 宋体 12: 已收到", directories[2]);
            Assert.DoesNotContain("ImageDescription", directories[1] + directories[3]);
            Assert.False(api.TIFWriteText(joined, "x", 4, 0, 0, font));
            Assert.Contains("No page 4", FaxDllAPI.GetLastError());
        }
    }
}
