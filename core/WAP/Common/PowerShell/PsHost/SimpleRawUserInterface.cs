using System;
using System.Management.Automation.Host;

namespace SelbeLix.WAP.Common.PowerShell.PsHost
{
	/// <summary>
	/// A very basic implementation of a raw (low-level) user interface.
	/// This does not have any functionality, since at the time of writing everything
	/// needed is the Write* methods in PSHostUserInterface.
	/// </summary>
	public class SimpleRawUserInterface : PSHostRawUserInterface
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SimpleRawUserInterface"/> class.
		/// </summary>
		public SimpleRawUserInterface()
		{
		}

		/// <summary>
		/// The current console color for the background
		/// </summary>
		private ConsoleColor backgroundColor;

		/// <summary>
		/// When implemented by a derived class, gets or sets the background color of the text 
		///             to be displayed.
		/// </summary>
		/// <value>
		/// A <see cref="T:System.ConsoleColor"/> structure that specifies the background color is retrieved 
		/// or set.
		/// </value>
		public override ConsoleColor BackgroundColor
		{
			// Colors and sizes are only stored so scripts that read and write them do not fail;
			// nothing is drawn.
			get => backgroundColor;
			set => backgroundColor = value;
		}

		/// <summary>
		/// The current buffer size
		/// </summary>
		private Size bufferSize;

		/// <summary>
		/// When implemented by a derived class, gets or sets the size of the buffer area in characters.
		/// </summary>
		/// <value>
		/// A <see cref="Size"/> structure that specifies the width and height respectively 
		/// of the buffer area in characters.
		/// </value>
		public override Size BufferSize
		{
			get => bufferSize;
			set => bufferSize = value;
		}

		/// <summary>
		/// The current cursor position
		/// </summary>
		private Coordinates cursorPosition;

		/// <summary>
		/// When implemented by a derived class, gets or sets the column and row position of the 
		///             cursor in buffer coordinates.
		/// </summary>
		/// <value>
		/// A <see cref="Coordinates"/> structure that identifies the column and row of the cursor respectively.
		/// </value>
		public override Coordinates CursorPosition
		{
			get => cursorPosition;
			set => cursorPosition = value;
		}

		/// <summary>
		/// The current cursor size
		/// </summary>
		private int cursorSize;

		/// <summary>
		/// When implemented by a derived class, gets or sets the height of the cursor as a percentage 
		///             of the total cell height.  The width is equal to the max font width.
		/// </summary>
		/// <value>
		/// An integer percentage value representing the current cursor height.
		/// </value>
		public override int CursorSize
		{
			get => cursorSize;
			set => cursorSize = value;
		}

		/// <summary>
		/// The current foreground color
		/// </summary>
		private ConsoleColor foregroundColor;

		/// <summary>
		/// When implemented by a derived class, gets or sets the foreground color of the text 
		///             to be displayed.
		/// </summary>
		/// <value>
		/// A <see cref="ConsoleColor"/> structure that specifies the foreground color is retrieved 
		///             or set.
		/// </value>
		public override ConsoleColor ForegroundColor
		{
			get => foregroundColor;
			set => foregroundColor = value;
		}

		/// <summary>
		/// When implemented by a derived class, gets a value indicating whether a keyboard 
		///             key has been pressed.
		/// </summary>
		/// <value><see langword="true"/> if a key has been pressed; otherwise, <see langword="false"/>.</value>
		public override bool KeyAvailable => false;

		/// <summary>
		/// When implemented by a derived class, gets the maximum physical size of the window in character cells.  
		///             This is the size that the window could be if the window were made as large as
		///             the display, and the buffer made as large as the window size.
		/// </summary>
		/// <value>
		/// A <see cref="Size"/> structure that specifies the maximum window width and height in character cells.
		/// </value>
		public override Size MaxPhysicalWindowSize => new Size(800, 600);

		/// <summary>
		/// When implemented by a derived class, gets the largest window size.  This is the
		///             size of the window that is constrained by the window itself, the max monitor resolution
		///             and the font size.  This size reflects the size of the window that could be displayed given
		///             the current buffer.
		/// </summary>
		/// <value>
		/// A <see cref="Size"/> structure that specifies the maximum window width and height in character cells.
		/// </value>
		public override Size MaxWindowSize => new Size(800, 600);

		/// <summary>
		/// The current position of the window
		/// </summary>
		private Coordinates windowPosition;

		/// <summary>
		/// When implemented by a derived class, gets or sets the column and row position of 
		///             the top left corner of the display window, relative to the window buffer.
		/// </summary>
		/// <value>
		/// A <see cref="Coordinates"/> structure that identifies the column and row of the top left corner 
		///             of the window respectively.
		/// </value>
		public override Coordinates WindowPosition
		{
			get => windowPosition;
			set => windowPosition = value;
		}
		
		/// <summary>
		/// The size of the window
		/// </summary>
		private Size windowSize;

		/// <summary>
		/// When implemented by a derived class, gets or sets the width and height of the display 
		///             window in character cells.
		/// </summary>
		/// <value>
		/// A <see cref="Size"/> structure that specifies the width and height respectively of the window 
		///             in character cells.
		/// </value>
		public override Size WindowSize
		{
			get => windowSize;
			set => windowSize = value;
		}

		/// <summary>
		/// The window title
		/// </summary>
		private string windowTitle;

		/// <summary>
		/// When implemented by a derived class, gets or sets the title of the display window.
		/// </summary>
		/// <value>
		/// A <see cref="String"/> that specifies the title of the display window.
		/// </value>
		public override string WindowTitle
		{
			get => windowTitle;
			set => windowTitle = value;
		}

		/// <summary>
		/// When implemented by a derived class, resets the input buffer.
		/// </summary>
		public override void FlushInputBuffer()
		{
		}

		/// <summary>
		/// When implemented by a derived class, retrieves a multi-dimensional array of <see cref="BufferCell"/> structures that represents
		///             the buffer contents at a specified location.
		/// </summary>
		/// <param name="rectangle">A <see cref="Rectangle"/> structure that specifies a location in the 
		///             buffer.</param>
		/// <returns>A rectangular array of <see cref="BufferCell"/> structures representing buffer contents.</returns>
		public override BufferCell[,] GetBufferContents(Rectangle rectangle)
		{
			// Buffer access has no backing store; scripts that read, scroll or write the screen
			// buffer get NotImplementedException.
			throw new NotImplementedException("The method or operation is not implemented.");
		}

		/// <summary>
		/// When implemented by a derived class, gets information about a key that is
		///             pressed.  The method cannot be used to retrieve information about a key that is
		///             pressed in combination with modifier keys such as CAPS LOCK and NUM LOCK.
		///             The <paramref name="options"/> parameter determines whether to include those keys as well as
		///             the character representation of the key press, the virtual key code of the key press,
		///             and the states of the modifier keys.  Setting the options to IncludeKeyUp and IncludeKeyDown will result in both key up and key down events being returned.
		/// </summary>
		/// <param name="options">A value that specifies options for reading.</param>
		/// <returns>
		/// A <see cref="KeyInfo"/> structure describing the key that was pressed, including the
		///             character representation of the key press, the virtual key code of the key press, and 
		///             the states of the modifier keys.
		/// </returns>
		/// <remarks>
		/// The <paramref name="options"/> parameter to this function can only be the <see cref="ReadKeyOptions"/> enum values AllowCtrlC and NoEcho, or the generic System.Enum value of 0.
		/// </remarks>
		public override KeyInfo ReadKey(ReadKeyOptions options)
		{
			// No keyboard exists in a service, so any prompt for a key press fails here instead of
			// waiting forever.
			throw new NotImplementedException("The method or operation is not implemented.");
		}

		/// <summary>
		/// When implemented by a derived class, copies a region of the buffer to a different region of the buffer
		///             and fills the original bufferwith a specific character and foreground and background colors.
		/// </summary>
		/// <param name="source">A <see cref="Rectangle"/> structure that specifies the coordinates of the source 
		///             region to scroll.</param>
		/// <param name="destination">A <see cref="Coordinates"/> structure that contains the origin of the destination 
		///             region.</param>
		/// <param name="clip">A <see cref="Rectangle"/> structure that specifies the coordinates of the destination
		///             to display the scrolled information.</param>
		/// <param name="fill">A <see cref="BufferCell"/> structure that specifies the fill character and colors 
		///             to use for the left over space after the region is filled.</param>
		public override void ScrollBufferContents(Rectangle source, Coordinates destination, Rectangle clip,
			BufferCell fill)
		{
			throw new NotImplementedException("The method or operation is not implemented.");
		}

		/// <summary>
		/// When implemented by a derived class, copies an array of <see cref="BufferCell"/> structures to a region of the buffer.
		/// </summary>
		/// <param name="origin">A <see cref="Coordinates"/> structure that specifies the upper left coordinates 
		///             of the destination region of the buffer.</param>
		/// <param name="contents">A rectangular array of <see cref="BufferCell"/> structures that will be copied 
		///             to the buffer.</param>
		public override void SetBufferContents(Coordinates origin, BufferCell[,] contents)
		{
			throw new NotImplementedException("The method or operation is not implemented.");
		}

		/// <summary>
		/// When implemented by a derived class, copies a given character and foreground and background colors to all 
		///             elements of a rectangular region in the buffer.
		/// </summary>
		/// <param name="rectangle">A <see cref="Rectangle"/> structure that specifies the region of the buffer to 
		///             fill.</param>
		/// <param name="fill">A <see cref="BufferCell"/> structure that specifies the character and foreground and 
		///             background colors to use.</param>
		public override void SetBufferContents(Rectangle rectangle, BufferCell fill)
		{
			throw new NotImplementedException("The method or operation is not implemented.");
		}
	}
}
