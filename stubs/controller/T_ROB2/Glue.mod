MODULE Glue
    PERS beaddata bead_a := [9,0,"valve"];
    PERS equipdata valve := [2.5,TRUE];
ENDMODULE
