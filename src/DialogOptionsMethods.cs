/*
 * Collects the prompt and key pairs offered to the user and turns them into the options string
 * sent with a display message. Options are appended through AddSelectionOption into a list created
 * on first use. Reading GetActiveResponseOptions both builds the string and sets DialogOptions to
 * match the number of entries.
 */
using System.Collections.Generic;

namespace RentaTia
{
    class ClassTerminalResponse
    {
        public string Prompt { get; set; }
        public string KeyValue { get; set; }

        public override string ToString()
        {
            return Prompt;
        }
    }

    class DialogOptionsMethods
    {
        List<ClassTerminalResponse> m_MyDialogOptions { get; set; }

        public DialogOptionsType DialogOptions { get; set; }

        public List<ClassTerminalResponse> MyDialogOptions
        {
            get
            {
                if (m_MyDialogOptions == null)
                {
                    m_MyDialogOptions = new List<ClassTerminalResponse>();

                }
                return m_MyDialogOptions;
            }
        }


        public DialogOptionsMethods()
        {
        }

        /// <summary>
        /// The key is stored as KeyValue and the text as Prompt, the reverse of the parameter
        /// order.
        /// </summary>
        public void AddSelectionOption(string sKey, string sValue)
        {
            ClassTerminalResponse ctr = new ClassTerminalResponse();
            ctr.Prompt = sValue;
            ctr.KeyValue = sKey;
            MyDialogOptions.Add(ctr);
        }

        /// <summary>
        /// Reading this has a side effect. A single entry yields just its prompt and sets
        /// ResponseOneParameter. Two or more yield prompt=key pairs and set ResponseSelectOption;
        /// for example ("1","Yes") and ("2","No") give "Yes=1;No=2;". An empty list returns "" and
        /// leaves DialogOptions unchanged.
        /// </summary>
        public string GetActiveResponseOptions
        {
            get
            {
                string sValues = "";
                if (MyDialogOptions.Count == 0)
                    return sValues;

                if (MyDialogOptions.Count == 1)
                {
                    ClassTerminalResponse ctr = MyDialogOptions[0];
                    sValues = ctr.Prompt;
                    DialogOptions = DialogOptionsType.ResponseOneParameter;
                }
                else
                {

                    for (int i = 0; i < MyDialogOptions.Count; i++)
                    {
                        ClassTerminalResponse ctr = MyDialogOptions[i];
                        sValues = sValues + ctr.Prompt + "=" + ctr.KeyValue + ";";
                    }

                    DialogOptions = DialogOptionsType.ResponseSelectOption;
                }

                return sValues;
            }
        }
    }
}
