namespace Messaging {
    /// <summary>
    /// Each factory method pairs a command text with a fixed JobPhase and visibility; IsRequired
    /// and IsArchived stay false until set by the caller.
    /// </summary>
    internal class Message {
        private string body;
        private string title;
        private bool isVisible;
        private bool isRequired;
        private bool isArchived;
        private JobPhase kind;
        private object payload;

        public string Body {
            get {return body;}
            set {body = value;}
        }

        public string Title {
            get {return title;}
            set {title = value;}
        }

        public bool IsVisible {
            get {return isVisible;}
            set {isVisible = value;}
        }

        public bool IsRequired {
            get {return isRequired;}
            set {isRequired = value;}
        }

        public bool IsArchived {
            get { return isArchived; }
            set { isArchived = value; }
        }

        public JobPhase Kind {
            get { return kind; }
            set { kind = value; }
        }

        public object Payload {
            get { return payload; }
            set { payload = value; }
        }

        /// <summary>
        /// Body, Title and IsVisible are set to defaults before the arguments are applied, so Title
        /// is always empty and never null after construction.
        /// </summary>
        public Message(string text, bool visible = true, JobPhase phase = default(JobPhase)) {
            body = string.Empty;
            title = string.Empty;
            isVisible = true;
            Body = text;
            IsVisible = visible;
            Kind = phase;
        }

        public void SetPayload(object value) { Payload = value; }

        /// <summary>
        /// The argument is cast straight to string, so a non-string object throws
        /// InvalidCastException; null passes through as a null body.
        /// </summary>
        public static Message FromObject(object text, bool visible = true) {
            return new Message((string)text, visible);
        }
        public static Message CreateKind1() {
            return new Message((string) LookupString(2318), false, JobPhase.Phase1);
        }
        public static Message CreateKind6(bool flag = false) {
            return new Message((string) (flag ? LookupString(2338) : LookupString(2326)), true, JobPhase.Phase6);
        }
        public static Message CreateKind7() {
            return new Message((string) LookupString(2350), false, JobPhase.Phase7);
        }
        public static Message CreateKind8() {
            return new Message((string) LookupString(2362), false, JobPhase.Phase8);
        }
        public static Message CreateKind5(bool flag = false) {
            // The flag sets both the text and the visibility, so the unflagged form is always
            // built hidden.
            return new Message((string) (flag ? LookupString(2386) : LookupString(2374)), flag, JobPhase.Phase5);
        }
        public static Message CreateKind9(int value = 1, bool withSuffix = true) {
            // The suffix is only ever added when value is 1; for 5, say, the text ends in "5" even
            // if withSuffix was passed as true.
            if (value != 1)
                withSuffix = false;
            return new Message((string) ConcatThree(LookupString(2398), value.ToString(), withSuffix ? LookupString(2418) : ""), false, JobPhase.Phase9);
        }
        public static Message CreateKind2(object value) {
            // The value is cast to string inside ConcatTwo, so callers must pass a string or null;
            // null adds nothing, as string.Concat treats it as empty.
            return new Message((string) ConcatTwo(LookupString(2426), value), false, JobPhase.Phase2);
        }

        public static Message CreateKind3(int value = 1) {
            // Any value outside 0..2, negative included, falls back to 1, so the text always ends
            // in a single digit from 0 to 2.
            if (value < 0 || value > 2)
                value = 1;
            return new Message((string) ConcatTwo(LookupString(2446), value.ToString()), true, JobPhase.Phase3);
        }

        public static Message CreateKind4(int value = 1) {
            // Same clamp as CreateKind3: a value below 0 or above 2 becomes 1 before it is
            // appended.
            if (value < 0 || value > 2)
                value = 1;
            return new Message((string) ConcatTwo(LookupString(2466), value.ToString()), false, JobPhase.Phase4);
        }

        public static Message CreateKind10() {
            return new Message((string) LookupString(2486), true, JobPhase.Phase10);
        }
        public static Message CreateKind13() {
            return new Message((string) LookupString(2504), true, JobPhase.Phase13);
        }
        public static Message CreateKind11() {
            return new Message((string) LookupString(2522), true, JobPhase.Phase11);
        }
        public static Message CreateKind12() {
            return new Message((string) LookupString(2540), true, JobPhase.Phase12);
        }
        public static Message CreateKind15() {
            return new Message((string) LookupString(2558), true, JobPhase.Phase15);
        }
        public static Message CreateKind16() {
            return new Message((string) LookupString(2574), true, JobPhase.Phase16);
        }
        public static Message CreateKind14() {
            return new Message((string) LookupString(2594), true, JobPhase.Phase14);
        }
        public static Message CreateKind17() {
            return new Message((string) LookupString(2614), true, JobPhase.Phase17);
        }

        public static Message CreateKind18(object value) {
            return new Message((string) ConcatTwo(LookupString(2634), value), false, JobPhase.Phase18);
        }
        public static Message CreateKind20()
        { return new Message((string) LookupString(2654), false, JobPhase.Phase20); }

        public static Message CreateKind21() {
            return new Message((string) LookupString(2702), true, JobPhase.Phase21);
        }
        public static Message CreateForReadType(CYSANIX.GSM.MessageReadType read_type) {
            var readTypeText = (string) LookupString(2722);
            // Any read type other than UNREAD or READ keeps the default text looked up first.
            if (read_type == CYSANIX.GSM.MessageReadType.UNREAD)
                readTypeText = (string) LookupString(2752);
            else if (read_type == CYSANIX.GSM.MessageReadType.READ)
                readTypeText = (string) LookupString(2732);
            // The read-state text sits between a fixed prefix and a fixed suffix, giving a
            // three-part command.
            return new Message((string) ConcatThree(LookupString(2776), readTypeText, LookupString(2294)), false, JobPhase.Phase22);
        }
        public static Message CreateKind23(object value) {
            return new Message((string) ConcatTwo(LookupString(2798), value), true, JobPhase.Phase23);
        }
        public static Message CreateKind24(bool enabled = true) {
            // The same string index serves as the enabled part here and in CreateKind25, so both
            // commands end the same way when enabled.
            return new Message((string) ConcatTwo(LookupString(2818), enabled ? LookupString(2838) : LookupString(2200)), false, JobPhase.Phase24);
        }
        public static Message CreateKind25(bool enabled = true) {
            return new Message((string) ConcatTwo(LookupString(2844), enabled ? LookupString(2838) : LookupString(2200)), false, JobPhase.Phase25);
        }

        public static Message CreateKind27() {
            return new Message((string) LookupString(2870), false, JobPhase.Phase27);
        }
        /// <summary>
        /// The value is appended as given, with "0" when none is passed.
        /// </summary>
        public static Message CreateKind28(string value = "0") {
            return new Message((string) ConcatTwo(LookupString(2880), value), false, JobPhase.Phase28);
        }

        /// <summary>
        /// The result is typed as object, and each caller casts it back to string.
        /// </summary>
        internal static object LookupString(int index) { return Localization.AssemblyCryptoHelper.DecryptStringAt(index); }
        /// <summary>
        /// All three arguments are cast to string, so a non-string argument throws
        /// InvalidCastException.
        /// </summary>
        internal static object ConcatThree(object first, object second, object third) { return string.Concat((string)first, (string)second, (string)third); }
        internal static object ConcatTwo(object first, object second) { return string.Concat((string)first, (string)second); }
    }
}
