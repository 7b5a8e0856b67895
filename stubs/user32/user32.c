/* Stand-in for Windows' user32.dll: the one call the game makes. No key is ever held. */
short GetAsyncKeyState(int key) { return 0; }
