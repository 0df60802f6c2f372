MODULE DPBASE
    RECORD beaddata
        num flow;
        num delay;
        string gun;
    ENDRECORD
    RECORD equipdata
        num pressure;
        bool active;
    ENDRECORD
    PERS beaddata bead_start := [12,0.2,"gun1"];
    PERS equipdata gun1 := [4.5,TRUE];
ENDMODULE
