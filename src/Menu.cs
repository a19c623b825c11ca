using System;

namespace USBpm
{
    public delegate int MenuButtonFunction(int SelectedParameter);
    public delegate int MenuKnobFunction(IncrDirection IncrDir, double IncrCount);
    public delegate int MenuValueFunction(double coeff);
    public delegate int MenuEmptyFunction();

    /// <summary>
    /// One page of the six soft keys: the two text lines of each key, an optional picture for
    /// each key, and the handlers of the keys, the knob, Enter and the arrow keys.
    /// </summary>
    public class Menu
    {
        public string Btn1AStr, Btn1BStr, Btn2AStr, Btn2BStr, Btn3AStr, Btn3BStr;
        public string Btn4AStr, Btn4BStr, Btn5AStr, Btn5BStr, Btn6AStr, Btn6BStr;

        public string Btn1ImgResName = "";
        public string Btn2ImgResName = "";
        public string Btn3ImgResName = "";
        public string Btn4ImgResName = "";
        public string Btn5ImgResName = "";
        public string Btn6ImgResName = "";

        /// <summary>
        /// Every key of a page calls the same handler with its own number (1-6), so the form
        /// calls Btn1Function for all six keys.
        /// </summary>
        public MenuButtonFunction Btn1Function;
        public MenuKnobFunction KnobFunction;
        public MenuValueFunction EnterFunction;
        public MenuValueFunction UpArrFunction;
        public MenuValueFunction DownArrFunction;

        public Menu(string btn1A, string btn1B, string btn2A, string btn2B, string btn3A, string btn3B,
                    string btn4A, string btn4B, string btn5A, string btn5B, string btn6A, string btn6B,
                    MenuButtonFunction btn1Func, MenuButtonFunction btn2Func, MenuButtonFunction btn3Func,
                    MenuButtonFunction btn4Func, MenuButtonFunction btn5Func, MenuButtonFunction btn6Func,
                    MenuKnobFunction knobFunc, MenuEmptyFunction knobPushFunc, MenuValueFunction enterFunc,
                    MenuEmptyFunction escFunc, MenuEmptyFunction clearFunc, MenuValueFunction upArrFunc,
                    MenuValueFunction downArrFunc, MenuEmptyFunction leftArrFunc, MenuEmptyFunction rightArrFunc,
                    MenuEmptyFunction spareFunc)
        {
            this.Btn1AStr = btn1A;
            this.Btn1BStr = btn1B;
            this.Btn2AStr = btn2A;
            this.Btn2BStr = btn2B;
            this.Btn3AStr = btn3A;
            this.Btn3BStr = btn3B;
            this.Btn4AStr = btn4A;
            this.Btn4BStr = btn4B;
            this.Btn5AStr = btn5A;
            this.Btn5BStr = btn5B;
            this.Btn6AStr = btn6A;
            this.Btn6BStr = btn6B;
            this.Btn1Function = btn1Func;
            this.KnobFunction = knobFunc;
            this.EnterFunction = enterFunc;
            this.UpArrFunction = upArrFunc;
            this.DownArrFunction = downArrFunc;
        }

        public void SetButtonImages(string img1, string img2, string img3, string img4, string img5, string img6)
        {
            this.Btn1ImgResName = img1;
            this.Btn2ImgResName = img2;
            this.Btn3ImgResName = img3;
            this.Btn4ImgResName = img4;
            this.Btn5ImgResName = img5;
            this.Btn6ImgResName = img6;
        }
    }
}
