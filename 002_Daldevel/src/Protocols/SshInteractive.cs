using System;

namespace Daldevel.Protocols
{
    /// <summary>
    /// Contains an SSH interactive object.
    /// </summary>
    public class SshInteractive
    {
        readonly IntPtr context;

        /// <summary>
        /// A prompt of an SSH interactive object.
        /// </summary>
        public class Prompt
        {
            /// <summary>
            /// Gets whether the response will be hidden.
            /// </summary>
            public bool IsHideResponse { get; internal set; }

            /// <summary>
            /// Gets or sets the response.
            /// </summary>
            public string Response { get; set; }

            /// <summary>
            /// Gets the text.
            /// </summary>
            public string Text { get; internal set; }
        }

        /// <summary>
        /// Initializes a new instance of an SSH interactive object.
        /// </summary>
        /// <param name="interactiveContext">An interactive context.</param>
        public SshInteractive(IntPtr interactiveContext)
        {
            context = interactiveContext;
            // Prompts are sized by the count reported by native code, and PushResponses sends
            // exactly that many answers back.
            int count = DsshNativeAPI.InteractiveGetPromptCount(context);
            Prompts = new Prompt[count];
            Banner = DaldevelProtocolsHelper.StringFromNativeUtf8(DsshNativeAPI.InteractiveGetBanner(context));
            Instruction = DaldevelProtocolsHelper.StringFromNativeUtf8(DsshNativeAPI.InteractiveGetInstruction(context));
            Name = DaldevelProtocolsHelper.StringFromNativeUtf8(DsshNativeAPI.InteractiveGetName(context));
            for (int i = 0; i < count; i++)
            {
                Prompts[i] = new Prompt();
                IntPtr nativeString = DsshNativeAPI.InteractiveGetPrompt(context, i, out byte echo);
                Prompts[i].Text = DaldevelProtocolsHelper.StringFromNativeUtf8(nativeString);
                // A native echo flag of 0 means the typed answer should be hidden, as with a
                // password.
                Prompts[i].IsHideResponse = echo == 0;
            }
        }

        /// <summary>
        /// Gets or sets the banner.
        /// </summary>
        public string Banner { get; set; }

        /// <summary>
        /// Gets or sets the instruction.
        /// </summary>
        public string Instruction { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets the prompts.
        /// </summary>
        public Prompt[] Prompts { get; private set; }

        /// <summary>
        /// Sends one answer per prompt in prompt order; a null answer becomes an empty string so
        /// the count still matches. Each native copy is freed right after it is added.
        /// </summary>
        internal void PushResponses()
        {
            int count = Prompts.Length;
            for (int i = 0; i < count; i++)
            {
                if (Prompts[i].Response == null)
                {
                    Prompts[i].Response = string.Empty;
                }
                IntPtr response = DaldevelProtocolsHelper.NativeUtf8FromString(Prompts[i].Response);
                DsshNativeAPI.InteractiveAddResponse(context, response);
                DaldevelProtocolsHelper.FreeNativeUtf8(response);
            }
        }
    }
}
