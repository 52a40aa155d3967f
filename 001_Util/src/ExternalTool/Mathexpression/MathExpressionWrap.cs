using System;



using System.Text;

using System.Runtime.InteropServices;



namespace PF.ExternalTool

{
    /// <summary>

    /// 数式認識DLL

    /// </summary>

    public class MathExpressionWrap

    {

	    /// <summary>gets a string of result of recognition after executing HandsInkRecognize.DLL's</summary>
	    /// <param name="index">Index of recognition candidates in string</param>
	    [DllImport("MathematicalExpressionDLL.dll", CallingConvention = CallingConvention.Cdecl)]

        public static extern int HandsInkGetCandidatesMathML(int index,
            StringBuilder file_name,
            int choose_categary
            );


        /// <summary>gets a string of result of recognition after executing HandsInkRecognize.DLL's</summary>
        /// <param name="index">Index of recognition candidates in string</param>
        [DllImport("MathematicalExpressionDLL.dll", CallingConvention = CallingConvention.Cdecl)]

        public static extern void HandsInkGetCandidates(
            int index,
            StringBuilder buf,
            int nSize,
            int choose_categary
            );

		/// <summary>
		/// 認識候補数を取得する
		/// </summary>
		[DllImport("MathematicalExpressionDLL.dll",CallingConvention =CallingConvention.Cdecl)]
		public static extern int HandsInkGetCandidatesNum(int choose_categary);
        /// <summary>
        /// System.Drawing.Point is two sequential 32-bit ints (X, Y), so the array passes as native
        /// point pairs.
        /// </summary>
        [DllImport("MathematicalExpressionDLL.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool HandsInkAdd1Stroke(System.Drawing.Point[] Points, int point_num , int count1 );


        [DllImport("MathematicalExpressionDLL.dll", CallingConvention = CallingConvention.Cdecl)]

        public static extern ProcessingStatus HandsInkAddStrokes(

            int count

            );



        /// <summary>
        /// buf must be created with capacity of at least nSize, because the native side writes up
        /// to nSize characters into it.
        /// </summary>
        [DllImport("MathematicalExpressionDLL.dll", CallingConvention = CallingConvention.Cdecl)]

        public static extern void HandsInkRecognize(int choose_categary, StringBuilder buf, Int32 nSize);


        [DllImport("MathematicalExpressionDLL.dll", CallingConvention = CallingConvention.Cdecl)]

        public static extern IntPtr HandsInkCreateRecognizer();


        /// <summary>
        /// Takes the handle returned by HandsInkCreateRecognizer.
        /// </summary>
        [DllImport("MathematicalExpressionDLL.dll", CallingConvention = CallingConvention.Cdecl)]

        public static extern ProcessingStatus HandsInkCloseRecognizer(IntPtr engineHandle);



        [DllImport("MathematicalExpressionDLL.dll", CallingConvention = CallingConvention.Cdecl)]

        public static extern ProcessingStatus HandsInkGetErrorCode();



        /// <summary>

        /// Return true is successful; otherwise, returns false.

        /// </summary>



        [DllImport("kernel32.dll")]
        public static extern bool CreateProcess(
            string lpApplicationName,//point to name of executable module
             string lpCommandLine,//point to command line
             IntPtr lpProcessAttributes,//point to process security attributes
             IntPtr lpThreadAttributes,//pointer
            bool bInheritHandles,//handle inheritance
            uint dwCreationFlags,//creation flags
            IntPtr lpEnvironment,//pointer to new environment block
             string lpCurrentDirectory,//pointer to current directory name
            ref STARTUPINFO lpStartupInfo,//pointer to STARTUPINFO 
            out PROCESS_INFORMATION lpProcessInformation);//pointer to PROCESS_INFORMATION



        /// <summary>
        /// Returns 0 when the object is signaled, 0x102 on timeout and 0xFFFFFFFF on failure. A
        /// timeout of 0xFFFFFFFF waits without limit.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern uint WaitForSingleObject(
            IntPtr hHandle,//Process Handle,
            uint dwMilliseconds// Time-out interval in milliseconds 
            );


        /// <summary>
        /// This is a separate type from the other wrapper's ProcessingStatus, with the same values.
        /// Converting between the two needs a cast.
        /// </summary>
        public enum ProcessingStatus : int
        {
            SRE_NoMatter = 0,
            SRE_NotAvailable = 1,
            SRE_MemoryAlloc = 2,
            SRE_FileOpen = 3,
            SRE_IllegalArg = 4,
            SRE_Other = 5

        };



        /// <summary>
        /// Win32 requires nLength to hold the structure size before use.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]

        public class SECURITY_ATTRIBUTES
        {
            public int nLength;
            public string lpSecurityDescriptor;
            public bool bInheritHandle;

        }



        /// <summary>
        /// cb must be set to Marshal.SizeOf(typeof(STARTUPINFO)) before calling CreateProcess, as
        /// Win32 rejects other sizes.
        /// </summary>
        public struct STARTUPINFO
        {
            public int cb;
            public string lpReserved;
            public string lpDesktop;
            public string lpTitle;
            public int dwX;
            public int dwY;
            public int dwXSize;
            public int dwYSize;
            public int dwXCountChars;
            public int dwYCountChars;
            public int dwFillAttribute;
            public int dwFlags;
            public short wShowWindow;
            public short cbReserved2;
            public System.IntPtr lpReserved2;
            public System.IntPtr hStdInput;
            public System.IntPtr hStdOutput;
            public System.IntPtr hStdError;

        }



        /// <summary>
        /// CreateProcess fills in hProcess and hThread, and the caller owns both handles until it
        /// closes them.
        /// </summary>
        public struct PROCESS_INFORMATION
        {
            public IntPtr hProcess;
            public IntPtr hThread;
            public Int32 dwProcessId;
            public Int32 dwThreadId;

        }

    }

}
