// Stand-in for the Skype client's COM library (SKYPE4COMLib), which can't be had here.
// It keeps the state of one client and reports each change of it on the thread that created it;
// lines on standard input drive the client as its own user would: start, quit, call HANDLE.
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

        /// <summary>
        /// Minimized and Nosplash are ignored in this stub, unlike the real client, which uses them
        /// for how it shows itself at start.
        /// </summary>
        public void Start(bool Minimized, bool Nosplash)
        {
            skype.Run();
        }
    }

    public class Call
    {
        internal SkypeClass skype;
        internal int id;
        internal TCallStatus status;
        public string PartnerHandle { get; internal set; }

        public void Answer()
        {
            if (status != TCallStatus.clsRinging)
                throw new InvalidOperationException("Call " + id + " is not ringing.");
            skype.Report(this, TCallStatus.clsInProgress);
        }
    }

    public class SkypeClass : Skype
    {
        public event Action<TAttachmentStatus> AttachmentStatus;
        public event Action<Call, TCallStatus> CallStatus;

        readonly SynchronizationContext ui = SynchronizationContext.Current;
        readonly Client client = new Client();
        TAttachmentStatus? status;
        bool attached;
        int calls;

        public SkypeClass()
        {
            client.skype = this;
            new Thread(Read) { IsBackground = true }.Start();
        }

        public Client Client { get { return client; } }

        /// <summary>
        /// Protocol and Wait are ignored and the result only arrives by event, unlike the real
        /// Attach, which with Wait set blocks until attaching ends.
        /// </summary>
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
            if (words[0] == "call" && words.Length == 2)
                Report(new Call { skype = this, id = ++calls, PartnerHandle = words[1] }, TCallStatus.clsRinging);
        }

        void Report(TAttachmentStatus s)
        {
            if (status == s) return;
            status = s;
            Console.WriteLine("attachment: " + s);
            ui.Post(_ => { if (AttachmentStatus != null) AttachmentStatus(s); }, null);
        }

        internal void Report(Call call, TCallStatus s)
        {
            call.status = s;
            Console.WriteLine("call " + call.id + " from " + call.PartnerHandle + ": " + s);
            ui.Post(_ => { if (CallStatus != null) CallStatus(call, s); }, null);
        }
    }
}
