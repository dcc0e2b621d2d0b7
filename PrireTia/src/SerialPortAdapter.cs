/*
 * Wraps one System.IO.Ports.SerialPort, created for a named port, behind ISerialPort, passing each
 * read, write, open, close and timeout call straight through. Line settings move in and out as a
 * SerialPortSettings value. GetSettings snapshots the live port, and ApplySettings compares that
 * snapshot with the wanted settings before reconfiguring.
 */
using System;
using System.IO.Ports;

/// <summary>The settings of a serial line (the CHDU's), as its config file keeps them.</summary>
public struct SerialPortSettings
{
    /// <summary>
    /// Unsigned here while SerialPort uses int; GetSettings and ApplySettings cast between the two.
    /// </summary>
    public uint BaudRate;
    public byte DataBits;
    public StopBits StopBits;
    public Parity Parity;
    public string PortName;
    public Handshake Handshake;
    public bool DtrEnable;
    public bool RtsEnable;
}

/// <summary>ISerialPort over System.IO.Ports.SerialPort.</summary>
internal sealed class SerialPortAdapter : ISerialPort
{
    private readonly SerialPort port;

    public SerialPortAdapter(string portName)
    {
        port = new SerialPort(portName);
    }

    public int Read(byte[] buffer, int offset, int count)
    {
        return port.Read(buffer, offset, count);
    }

    public void Write(byte[] buffer, int offset, int count)
    {
        port.Write(buffer, offset, count);
    }

    public void Configure(int baudRate, Parity parity, int dataBits, StopBits stopBits, Handshake handshake)
    {
        port.BaudRate = baudRate;
        port.Parity = parity;
        port.DataBits = dataBits;
        port.StopBits = stopBits;
        port.Handshake = handshake;
    }

    public void Open()
    {
        port.Open();
    }

    public void Flush()
    {
        // SerialPort.BaseStream is available only while the port is open, so this needs Open
        // first.
        port.BaseStream.Flush();
    }

    public SerialPortSettings GetSettings()
    {
        return new SerialPortSettings
        {
            BaudRate = (uint)port.BaudRate,
            DataBits = (byte)port.DataBits,
            StopBits = port.StopBits,
            Parity = port.Parity,
            PortName = port.PortName,
            Handshake = port.Handshake,
            DtrEnable = port.DtrEnable,
            RtsEnable = port.RtsEnable
        };
    }

    /// <summary>Sets the line as the settings say (not its name); without force only when they differ.</summary>
    public void ApplySettings(SerialPortSettings settings, bool force)
    {
        SerialPortSettings current = GetSettings();
        // The struct arrived by value, so this changes only the local copy. Copying the live name
        // in makes the comparison below ignore the port name.
        settings.PortName = current.PortName;
        // The struct's Equals compares every field. Any one difference, such as 9600 versus 19200
        // baud, causes a full reconfigure, and force skips the check.
        if (!force && current.Equals(settings))
            return;
        Configure((int)settings.BaudRate, settings.Parity, settings.DataBits, settings.StopBits, settings.Handshake);
        // DTR and RTS are set apart from Configure, which covers only framing and handshake.
        port.DtrEnable = settings.DtrEnable;
        port.RtsEnable = settings.RtsEnable;
    }

    public void SetRequestToSend(bool enabled)
    {
        port.RtsEnable = enabled;
    }

    public void Close()
    {
        port.Close();
    }

    public int GetInputCount()
    {
        return port.BytesToRead;
    }

    public int GetOutputCount()
    {
        return port.BytesToWrite;
    }

    public int ReadTimeout
    {
        get { return port.ReadTimeout; }
        set { port.ReadTimeout = value; }
    }

    public int WriteTimeout
    {
        get { return port.WriteTimeout; }
        set { port.WriteTimeout = value; }
    }

    public void Dispose()
    {
        port.Dispose();
    }
}
