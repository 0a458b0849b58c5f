namespace CYSANIX.GSM.Data {

    /// <summary>
    /// Sommario informazioni modem.
    /// Sumary modem informations.
    /// </summary>
    public class ModemInfo {

        /// <summary>
        /// Nome modem.
        /// Modem name.
        /// </summary>
        public string Name { get; internal set; }

        /// <summary>
        /// Modem in uso con PIN.
        /// Modem using by pin.
        /// </summary>
        public bool UsingPIN { get; internal set; }

        /// <summary>
        /// Hardware version modem.
        /// Modem hardware version.
        /// </summary>
        public string HardVersion { get; internal set; }

        /// <summary>
        /// Software version modem.
        /// Modem software version.
        /// </summary>
        public string SoftVersion { get; internal set; }

        /// <summary>
        /// IMEI modem.
        /// Modem IMEI.
        /// </summary>
        public string IMEI { get; internal set; }

        /// <summary>
        /// Livello ricezione modem.
        /// Modem receive signal.
        /// </summary>
        public int Signal { get; internal set; }

        /// <summary>
        /// Stato registazione rete modem.
        /// Modem registration status.
        /// </summary>
        public RegistrationType RegistrationStatus { get; internal set; }

        /// <summary>
        /// Nome operatore di rete.
        /// Network operator name.
        /// </summary>
        public string OperatorName { get; internal set; }

        /// <summary>
        /// Modem inizializzato.
        /// Modem is inited.
        /// </summary>
        public bool IsInit {
            get {
                // Identified only when name, hardware version, software version and IMEI are all
                // non-empty; signal, registration and operator play no part. Each string is read
                // with Length, so none may be null here.
                if (Name.Length > 0) {
                    if (HardVersion.Length > 0) {
                        if (SoftVersion.Length > 0)
                            return IMEI.Length > 0;
                    }
                }

                // Any one of the four still empty, for example after Init, makes this false.
                return false;
            }
        }

        /// <summary>
        /// Inizializza dati modem.
        /// Init modem data.
        /// </summary>
        internal void Init() {
            // Resets to the same empty state as a new instance, so IsInit turns false until all
            // four identity strings are filled again.
            Name = string.Empty;
            UsingPIN = false;
            HardVersion = string.Empty;
            SoftVersion = string.Empty;
            IMEI = string.Empty;
            Signal = 0;
            RegistrationStatus = RegistrationType.No;
            OperatorName = string.Empty;
        }

        /// <summary>
        /// Modem info ctor.
        /// Ctor info modem.
        /// </summary>
        public ModemInfo() {
            // Strings start empty rather than null so IsInit can read Length. The other members
            // keep their type defaults here, while Init sets RegistrationStatus to No explicitly.
            Name = string.Empty;
            HardVersion = string.Empty;
            SoftVersion = string.Empty;
            IMEI = string.Empty;
            OperatorName = string.Empty;
        }
    }
}
