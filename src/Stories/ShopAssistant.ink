// The shop assistant's own dialogue (a Dialogue in Town/Shop that the staff door's ActionStartDialogue starts).
-> DONE

=== back_way ===
Assistant: Staff only! ...Oh, all right. Out the back, quick.
-> DONE
