// Stand-in for the Skype client's COM library (SKYPE4COMLib), which can't be had here.
// It keeps the state of one client and reports each change of it on the thread that created it;
// lines on standard input drive the client as its own user would: start, quit.
using System;
using System.Threading;

namespace SKYPE4COMLib
{
    public enum TAttachmentStatus { apiAttachAvailable, apiAttachSuccess, apiAttachNotAvailable }

    public enum TCallStatus { clsRinging, clsInProgress }

    public interface Skype
    {
        void Attach(int Protocol, bool Wait);
        Client Client { get; }
    }

    public class Client
    {
        internal SkypeClass skype;
        public bool IsRunning { get; internal set; }

        public void Start(bool Minimized, bool Nosplash)
        {
            skype.Run();
        }
    }

    // No call rings yet.
    public class Call
    {
        public string PartnerHandle { get; internal set; }

        public void Answer()
        {
        }
    }

    public class SkypeClass : Skype
    {
        public event Action<TAttachmentStatus> AttachmentStatus;

        readonly SynchronizationContext ui = SynchronizationContext.Current;
        readonly Client client = new Client();
        TAttachmentStatus? status;
        bool attached;

        public SkypeClass()
        {
            client.skype = this;
            new Thread(Read) { IsBackground = true }.Start();
        }

        public Client Client { get { return client; } }

        public void Attach(int Protocol, bool Wait)
        {
            if (attached) return;
            attached = client.IsRunning;
            Report(attached ? TAttachmentStatus.apiAttachSuccess : TAttachmentStatus.apiAttachNotAvailable);
        }

        internal void Run()
        {
            if (client.IsRunning) return;
            client.IsRunning = true;
            Report(TAttachmentStatus.apiAttachAvailable);
        }

        void Read()
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                string[] words = line.Trim().Split(new[] { ' ' }, 2);
                ui.Post(_ => Command(words), null);
            }
        }

        void Command(string[] words)
        {
            if (words[0] == "start") Run();
            if (words[0] == "quit")
            {
                client.IsRunning = attached = false;
                Report(TAttachmentStatus.apiAttachNotAvailable);
            }
        }

        void Report(TAttachmentStatus s)
        {
            if (status == s) return;
            status = s;
            Console.WriteLine("attachment: " + s);
            ui.Post(_ => { if (AttachmentStatus != null) AttachmentStatus(s); }, null);
        }
    }
}
