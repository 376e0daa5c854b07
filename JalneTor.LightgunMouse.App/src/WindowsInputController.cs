/*
 * Sends single key presses and releases to Windows through user32's SendInput. KeyDown and KeyUp
 * differ only in the flag they pass to SendKey. SendKey fills one INPUT record with the keyboard
 * member of its union and sends it. The result of each call is kept in LastError until the next
 * one. The nested structs mirror the Win32 layouts so that the size given to SendInput matches
 * what Windows expects.
 */
using System;
using System.Runtime.InteropServices;

namespace JalneTor.LightgunMouse.WindowsInput
{
    /// <summary>
    /// Sends keyboard events through user32's SendInput. A false return leaves the Win32 error in
    /// LastError.
    /// </summary>
    public sealed class WindowsInputController
    {
        /// <summary>
        /// The INPUT type tag for keyboard input (INPUT_KEYBOARD in the Win32 headers).
        /// </summary>
        private const uint InputKeyboard = 1;
        /// <summary>
        /// KEYEVENTF_KEYUP. A flags value of 0 means key down.
        /// </summary>
        private const uint KeyEventKeyUp = 0x0002;

        /// <summary>
        /// Set to 0 after a successful send, or to the Win32 error of the failed one. It holds
        /// until the next KeyDown or KeyUp.
        /// </summary>
        public int LastError { get; private set; }

        public bool KeyDown(int virtualKey)
        {
            return SendKey(virtualKey, 0);
        }

        public bool KeyUp(int virtualKey)
        {
            return SendKey(virtualKey, KeyEventKeyUp);
        }

        /// <summary>
        /// The scan code, time and extra-info fields stay zero, so Windows stamps its own time. The
        /// cast to ushort keeps only the low 16 bits, so 65536 + 13 is sent as 13.
        /// </summary>
        private bool SendKey(int virtualKey, uint flags)
        {
            Input[] inputs = new Input[1];
            inputs[0].Type = InputKeyboard;
            inputs[0].Data.Keyboard.VirtualKey = (ushort)virtualKey;
            inputs[0].Data.Keyboard.Flags = flags;

            // SendInput returns how many events it inserted. With one event, anything but 1 means
            // it was blocked or rejected.
            if (SendInput(1, inputs, Marshal.SizeOf(typeof(Input))) == 1)
            {
                LastError = 0;
                return true;
            }

            // Only readable because the import sets SetLastError = true. Otherwise the marshaller
            // would not preserve the error.
            LastError = Marshal.GetLastWin32Error();
            return false;
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern uint SendInput(uint inputCount, Input[] inputs, int inputSize);

        /// <summary>
        /// Windows' INPUT: a type tag and the mouse/keyboard/hardware union, so its size is the one
        /// SendInput expects for cbSize.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct Input
        {
            public uint Type;
            public InputUnion Data;
        }

        /// <summary>
        /// All three members share offset 0, so the union is as large as its largest member.
        /// MouseInput and HardwareInput are declared for that reason even though only Keyboard is
        /// written.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        private struct InputUnion
        {
            [FieldOffset(0)] public MouseInput Mouse;
            [FieldOffset(0)] public KeyboardInput Keyboard;
            [FieldOffset(0)] public HardwareInput Hardware;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct MouseInput
        {
            public int Dx;
            public int Dy;
            public uint MouseData;
            public uint Flags;
            public uint Time;
            public IntPtr ExtraInfo;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct KeyboardInput
        {
            public ushort VirtualKey;
            public ushort ScanCode;
            public uint Flags;
            public uint Time;
            public IntPtr ExtraInfo;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct HardwareInput
        {
            public uint Message;
            public ushort ParamL;
            public ushort ParamH;
        }
    }
}
